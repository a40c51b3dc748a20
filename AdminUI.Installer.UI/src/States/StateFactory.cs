/*
 * Resolves wizard states from the SimpleInjector container. The registration decides whether a
 * call returns a new or a shared instance.
 */
using SimpleInjector;
using System;

namespace AdminUI.Installer.UI.States
{
    public class StateFactory : IStateFactory
    {
        private readonly Container container;

        public StateFactory(Container container)
        {
            this.container = container ?? throw new ArgumentNullException(nameof(container));
        }

        public TService GetState<TService>() where TService : class, IState
        {
            return container.GetInstance<TService>();
        }
    }
}
