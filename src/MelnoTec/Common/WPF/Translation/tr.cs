using System.Linq;
using System.Windows;
using System.Windows.Markup;

namespace MelnoTec.Common.WPF.Translation
{
    /// <summary>
    /// Translation wrapper xaml element (for non-Controls).
    /// </summary>
    [ContentProperty("Content")]
    public class tr : System.Windows.Documents.Run
    {
        /// <summary>
        /// This is replaced on every text or context change; the previous one is disposed so it
        /// stops listening to language changes.
        /// </summary>
        TranslationData m_translation;
        string m_Context;

        /// <summary>
        /// Initializes a new instance of the <see cref="tr"/> class.
        /// </summary>
        public tr()
        {
        }

        /// <summary>
        /// Get or set translation context.
        /// </summary>
        public string Context
        {
            get
            {
                return m_Context;
            }
            set
            {
                m_Context = value;

                // update the text because the context has changed; the translation keeps its
                // source key, and a Content set later uses this context
                if (m_translation != null)
                    m_translation.UpdateContext(value);
            }
        }

        // remove a potential existing translation object, also remove
        // any event handler on it and create a new local TranslationData object.
        void UpdateText(string text)
        {
            // dispose any potential existing Translation object
            if (m_translation != null)
            {
                // unsubscribe from event
                m_translation.PropertyChanged -= TranslationDataChanged;

                // dipose the object
                m_translation.Dispose();
            }
            // create a new object
            m_translation = new TranslationData(text, m_Context);

            // set the Text property to the "translated" value
            Text = m_translation.Value;

            // set property on the client object (which
            // represents the actual Translation)
            m_translation.PropertyChanged += TranslationDataChanged;
        }

        // react on events. If the the TranslationData indicates something's changed
        // read the "Value" property.
        void TranslationDataChanged(object sender, System.ComponentModel.PropertyChangedEventArgs args)
        {
            // if the property "Value" telss us that the text has changed, update 
            // the text of this element
            if (args.PropertyName == "Value")
                Text = m_translation.Value;
        }

        /// <summary>
        /// Identifies the <see cref="Content"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty ContentProperty =
            DependencyProperty.Register(
            "Content", typeof(string), typeof(tr),
            new FrameworkPropertyMetadata((string)null,
                new PropertyChangedCallback(OnContentPropertyChanged)));

        // setter and getter for the Content property
        /// <summary>
        /// Get or set the content whose content should be displayed in translated form.
        /// </summary>
        public string Content
        {
            get
            {
                return (string)GetValue(ContentProperty);
            }
            set
            {
                SetValue(ContentProperty, value);
            }
        }

        // called when the content of this element changes; the translated
        // content is then stored in the Text property.
        private static void OnContentPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            tr trObj = (tr)d;

            string Value = e.NewValue as string;
            if (Value != null)
            {

                // Null content is ignored, so the previous translation stays in place.
                trObj.UpdateText(Value);
            }
            
        }
    }
}
