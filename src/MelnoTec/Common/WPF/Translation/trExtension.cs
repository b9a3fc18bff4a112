using System;
using System.Windows;
using System.Windows.Markup;

namespace MelnoTec.Common.WPF.Translation
{
    /// <summary>
    /// Translation wrapper xaml element.
    /// </summary>
    [ContentProperty("Id")]
    [MarkupExtensionReturnType(typeof(string))]
    public class trExtension : MarkupExtension
    {
        TranslationData td;

        /// <summary>
        /// Initializes a new instance of the <see cref="trExtension"/> class.
        /// </summary>
        public trExtension()
        { }

        /// <summary>
        /// Initializes a new instance of the <see cref="trExtension"/> class.
        /// </summary>
        /// <param name="id"> String id. </param>
        public trExtension(string id)
        {
            this.Id = id;
            this.NoUpdate = false;
        }

        #region Attributes

        /// <summary>
        /// Gets or sets string id.
        /// </summary>
        /// <value> The string id. </value>
        [ConstructorArgument("id")]
        public string Id { get; set; }

        /// <summary>
        /// Get or Set translation context
        /// </summary>
        public string Context { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether translation no manual update.
        /// </summary>
        /// <value> True if no manual update, false if not. </value>
        public bool NoUpdate { get; set; }

        #endregion

        #region implementation of MarkupExtension

        /// <summary>
        /// When implemented in a derived class, returns an object that is set as the value of the target
        /// property for this markup extension.
        /// </summary>
        /// <returns>
        /// The object value to set on the property where the extension is applied.
        /// </returns>
        /// <param name="serviceProvider"> Object that can provide services for the markup extension. </param>
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            if (this.NoUpdate)
            {
                // With NoUpdate the value is read once and does not follow later language changes.
                td = new TranslationData(Id, Context);
                return td.Value;
            }
            else
            {
                System.Windows.Data.Binding binding = new System.Windows.Data.Binding("Value");
                // The binding source holds the TranslationData, which is never disposed here and
                // stays registered until it is collected.
                binding.Source = new TranslationData(Id, Context);
                binding.Mode = System.Windows.Data.BindingMode.OneWay;

                // Delegating to the binding returns a live binding expression for the target
                // property, so the text updates when the language changes.
                return binding.ProvideValue(serviceProvider);
            }
        }
        #endregion
    }
}
