/*
 * Contact hub between settings home and the two contact options: the hotline opens the call view
 * and the email option opens the email form. Before loading the email form, it reads the
 * enumerator's stored email and asks the poll manager whether any active or past polls exist. It
 * then hands the email, whether one is set, and that flag to the email view model through the view
 * factory's initializer. Back returns to settings home.
 */
using System;
using System.Windows.Input;
using CATI.Core.Services;
using CATI.Core.UI.Components;
using CATI.Core.UI.Dialog;
using CATI.Core.UI.Pages;
using GarmeRia.Core.Extensions;
using GarmeRia.Device.Services;
using GarmeRia.Messaging.Common.Services;
using GarmeRia.Network.Common.Models;
using GarmeRia.Package.AuthenticationEmail.Models;
using GarmeRia.Package.Authentication.Network;
using GarmeRia.Package.Survey.Services;
using GarmeRia.Package.Translator;
using GarmeRia.UI.PagesWithSubviews.Pages;
using GarmeRia.UI.PagesWithSubviews.Services;
using Xamarin.Forms;

namespace CATI.Core.UI.ViewModels
{
    public class SettingsContactHomeViewModel : CatiBodyViewModelBase
    {
        private readonly IViewFactory _viewFactory;
        private readonly InterviewerPollManager _interviewerPollManager;
        private readonly EnumeratorService _enumeratorService;

        public ICommand HotlineCommand { get; }
        public ICommand EmailCommand { get; }

        public SettingsContactHomeViewModel(IViewFactory viewFactory, 
            IMessagingService msgService,
            InterviewerPollManager interviewerPollManager, 
            EnumeratorService enumeratorService,
            SurveySyncController surveySyncController,
            NetworkService networkService) 
            : base(msgService, enumeratorService, networkService, surveySyncController)
        {
            _viewFactory = viewFactory ?? throw new ArgumentNullException(nameof(viewFactory));
            _interviewerPollManager = interviewerPollManager ?? throw new ArgumentNullException(nameof(interviewerPollManager));
            _enumeratorService = enumeratorService ?? throw new ArgumentNullException(nameof(enumeratorService));

            HotlineCommand = new Command(() => HotlineAction());
            EmailCommand = new Command(async () => await EmailActionAsync());
        }

        /// <summary>
        /// Always returns to settings home and returns true.
        /// </summary>
        public override bool OnBackButton()
        {
            var v = _viewFactory.GetView<SettingsHomeViewModel>();

            PageController.LoadBody(v);

            return true;
        }

        private void HotlineAction()
        {
            var v = _viewFactory.GetView<SettingsContactCallViewModel>();

            PageController.LoadBody(v);
        }

        private async System.Threading.Tasks.Task EmailActionAsync()
        {
            // A missing enumerator info or email gives null, so HasSetEmail becomes false and the
            // form starts with an empty address.
            var email = _enumeratorService.EnumeratorInfo?.Email;
            bool hasSetEmail = !string.IsNullOrEmpty(email);

            var hasProjects = await _interviewerPollManager.HasActiveOrPastPollsAsync();

            // The values are assigned in the factory callback, before LoadBody shows the view,
            // because the email view's OnAppearing reads HasProjects.
            var v = _viewFactory.GetView<SettingsContactEmailViewModel>(vm =>
            {
                vm.Email = email;
                vm.HasSetEmail = hasSetEmail;
                vm.HasProjects = hasProjects;
            });

            PageController.LoadBody(v);
        }
    }
}
