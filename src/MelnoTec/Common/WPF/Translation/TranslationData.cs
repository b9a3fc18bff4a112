using MelnoTec.Common;
using System;
using System.Linq;
using System.Reflection;
using System.Windows;

namespace MelnoTec.Common.WPF.Translation
{
    /// <summary>
    /// A class providing some translation functionality to XAML (WPF) elements.
    /// </summary>
    /// <remarks>
    /// This type obscures itself from being "renamed" because optimization and the like
    /// can cause the property names used in data binding to be "broken" or mangled. By
    /// using the <see cref="ObfuscationAttribute"/> here, we can protect this type from
    /// such damage.
    /// </remarks>
    [Obfuscation(Feature = "renaming", Exclude = true, ApplyToMembers = true)]
    internal class TranslationData : IWeakEventListener, System.ComponentModel.INotifyPropertyChanged, IDisposable
    {
        #region ctors & dtor

        public TranslationData(string id, string context)
        {
            m_Id = id;
            m_Context = context;

            // Register for language-changed events
            if (MelnoTec.Common.tr.Instance != null)
            {
                // The listener is registered only with the instance set at construction; an
                // instance assigned later is never listened to.
                LanguageChangedEventManager.AddListener(MelnoTec.Common.tr.Instance, this);
            }
        }

        ~TranslationData()
        {
            Dispose(false);
        }
        #endregion

        #region Dispose

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Remove language-changed event handler
                if (MelnoTec.Common.tr.Instance != null)
                {
                    // The listener is removed from the current Instance, which may not be the one
                    // it was added to.
                    LanguageChangedEventManager.RemoveListener(MelnoTec.Common.tr.Instance, this);
                }
            }
        }
        #endregion

        #region Value property

        public string Value
        {
            get
            {
                if (MelnoTec.Common.tr.Instance != null)
                {
                    // A blank or whitespace-only context is treated as no context.
                    if (!string.IsNullOrWhiteSpace(m_Context))
                    {
                        return MelnoTec.Common.tr.Instance.Translate(m_Context, m_Id);
                    }
                    else
                    {
                        return MelnoTec.Common.tr.Instance.Translate(m_Id);
                    }
                }
                else
                {
                    // Without an instance the id itself is shown, so ids should be readable
                    // default text.
                    return m_Id;
                }
            }
        }
        #endregion

        #region IWeakEventListener realiziation

        public bool ReceiveWeakEvent(System.Type managerType, object sender, EventArgs e)
        {
            // We need to manually check the event manager type
            if (managerType == typeof(LanguageChangedEventManager))
            {
                OnLanguageChanged(sender, e);
                return true;
            }
            return false;
        }
        #endregion

        #region INotifyPropertyChanged implementation

        void OnLanguageChanged(object sender, EventArgs e)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("Value"));
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        #endregion

        #region Private Members

        readonly string m_Id;
        string m_Context;
        #endregion

        internal void UpdateContext(string context)
        {
            m_Context = context;

            // Raising the "Value" change makes bound targets read the value again with the new
            // context.
            OnLanguageChanged(this, null);
        }
    }
}
