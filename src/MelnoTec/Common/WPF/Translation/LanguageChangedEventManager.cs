/*
 * Forwards LanguageChanged events from an ITranslation source to listeners through the WPF weak
 * event pattern, so the source holds no strong reference to them. AddListener and RemoveListener
 * work on one manager instance that is created on first use. The base class calls StartListening
 * and StopListening to hook the source, and OnLanguageChanged hands each event to the registered
 * listeners.
 */
using System;
using System.Windows;

namespace MelnoTec.Common.WPF.Translation
{
    /// <summary>
    /// The <see cref="https://msdn.microsoft.com/de-de/library/system.windows.weakeventmanager(v=vs.110).aspx"/>
    /// </summary>
    internal class LanguageChangedEventManager : WeakEventManager
    {

        public static void AddListener(ITranslation source, IWeakEventListener listener)
        {
            CurrentManager.ProtectedAddListener(source, listener);
        }

        public static void RemoveListener(ITranslation source, IWeakEventListener listener)
        {
            CurrentManager.ProtectedRemoveListener(source, listener);
        }

        private void OnLanguageChanged(object sender, EventArgs e)
        {
            DeliverEvent(sender, e);
        }

        protected override void StartListening(object source)
        {
            ((ITranslation)source).LanguageChanged +=
                new EventHandler(OnLanguageChanged);
        }

        /// <summary>
        /// Unsubscribing with a new delegate works because delegates to the same method and target
        /// compare equal.
        /// </summary>
        protected override void StopListening(object source)
        {
            ((ITranslation)source).LanguageChanged -=
                new EventHandler(OnLanguageChanged);
        }

        private static LanguageChangedEventManager CurrentManager
        {
            get
            {
                Type managerType = typeof(LanguageChangedEventManager);
                LanguageChangedEventManager manager =
                    (LanguageChangedEventManager)GetCurrentManager(managerType);

                // The manager is created lazily and registered, so later lookups return this same
                // manager.
                if (manager == null)
                {
                    manager = new LanguageChangedEventManager();
                    SetCurrentManager(managerType, manager);
                }

                return manager;
            }
        }
    }
}
