/*
 * Works like the parameterless layout navigation, but the content view model is built from caller
 * arguments. Each constructor stores only one factory: the object[] one serves Navigate(object[])
 * and the single-object one serves Navigate(object). Calling the overload whose factory was not
 * set invokes a null delegate. Both overloads hand the new LayoutViewModel to processNavigate,
 * which names it, makes it current and pushes it onto the shared history stack.
 */
using GarreNex.ViewModels;
using GarreNex.Store;
using Microsoft.Extensions.DependencyInjection;
using System;
using GarreNex.Utils;

namespace GarreNex.Services
{
    public class LayoutParamNavigationService<TViewModel> : INavigationService where TViewModel : BaseViewModel
    {
        private readonly Func<object[], TViewModel> _createViewModel;
        private readonly Func<object, TViewModel> _createViewModelOneParam;
        public readonly Func<HeaderViewModel> _createHeaderViewModel;
        private readonly IServiceProvider _serviceProvider;

        private string _nameLayout;

        public LayoutParamNavigationService(IServiceProvider serviceProvider, Func<object[], TViewModel> createViewModel, Func<HeaderViewModel> createHeaderViewModel, string NameLayout)
        {
            _serviceProvider = serviceProvider;
            _createViewModel = createViewModel;
            _createHeaderViewModel = createHeaderViewModel;
            _nameLayout = NameLayout;
        }

        public LayoutParamNavigationService(IServiceProvider serviceProvider, Func<object, TViewModel> createViewModel, Func<HeaderViewModel> createHeaderViewModel, string NameLayout)
        {
            _serviceProvider = serviceProvider;
            _createViewModelOneParam = createViewModel;
            _createHeaderViewModel = createHeaderViewModel;
            _nameLayout = NameLayout;
        }

        public void Navigate()
        {
            throw new NotSupportedException();
        }
        public void Navigate(object[] parameter)
        {
            LayoutViewModel newViewModel = new LayoutViewModel(_serviceProvider, _createViewModel(parameter), _createHeaderViewModel());
            processNavigate(newViewModel);
        }
        /// <summary>
        /// An object[] argument binds to the array overload above, not this one, because the array
        /// parameter is the closer match.
        /// </summary>
        public void Navigate(object parameter)
        {
            LayoutViewModel newViewModel = new LayoutViewModel(_serviceProvider, _createViewModelOneParam(parameter), _createHeaderViewModel());
            processNavigate(newViewModel);
        }
        /// <summary>
        /// The view becomes current before the push, so a failed push throws with the new view
        /// already shown; the stack dump here is written at debug level.
        /// </summary>
        private void processNavigate(LayoutViewModel newViewModel)
        {
            NavigationStore navigationStore = _serviceProvider.GetRequiredService<NavigationStore>();
            HistoryStackStore<BaseViewModel> historyStore = _serviceProvider.GetRequiredService<HistoryStackStore<BaseViewModel>>();
            newViewModel.Name = _nameLayout;
            navigationStore.CurrentViewModel = newViewModel;

            if (!historyStore.TryPush(navigationStore.CurrentViewModel))
            {
                throw new GarreNexException($"Could not push {navigationStore.CurrentViewModel.Name} to history stack");
            }

            LoggingManager.log.Debug("-------------item in stack after param navi------");
            foreach (BaseViewModel item in historyStore.Items)
            {
                LoggingManager.log.Debug($"item in stack: {item.Name}");
            }
        }
    }
}
