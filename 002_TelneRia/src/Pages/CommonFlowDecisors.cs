/*
 * Walks a logged-in user through the onboarding checks in a fixed order: privacy policy, terms of
 * service, credential change, user data, then device reclaim. Each action names a step just
 * finished. NextAsync either opens the page for the next unmet requirement, clearing the
 * navigation stack, or calls itself with the following action. One call can therefore skip several
 * satisfied steps in a row. Every check reads the user from network.Authenticator.Get().LoggedUser
 * at the moment it runs.
 */
using System;
using System.Threading.Tasks;
using Telneria.Interfaces;
using Telneria.Pages.ChangeUsernameAndPassword;
using Telneria.Pages.CompleteUser;
using Telneria.Pages.Main;
using Telneria.Pages.PrivacyPolicy;
using Telneria.Pages.SignUp;
using Telneria.Pages.TermsOfService;
using Telneria.Services.Data.RestApi;
using network = Telneria.Services.Data.RestApi.network;

namespace Telneria.Pages
{
    public static class CommonFlowDecisors
    {
        public class Login : IFlow<Login.Actions>
        {
            public enum Actions
            {
                LOGIN_REQUIRED,
                LOGIN_SUCCESS,
                CHANGE_CREDENTIALS_SUCCESS,
                COMPLETE_USER_SUCCESS,
                PRIVACY_POLICY_ACCEPTED,
                TERMS_OF_SERVICE_ACCEPTED,
                SIGN_UP,
            }

            public async Task NextAsync(Actions obj)
            {
                switch(obj)
                {
                    case Actions.LOGIN_REQUIRED:
                        await App.NavigationService.NavigateAsyncWithClear(new LoginPage(), true);
                        break;
                    case Actions.LOGIN_SUCCESS:
                        // Only a false value opens the policy page; any other value falls through
                        // to the terms check.
                        if (network.Authenticator.Get().LoggedUser.privacyPolicyOK == false)
                        {
                            await App.NavigationService.NavigateAsyncWithClear(new PrivacyPolicyPage(false), true);
                        }
                        else
                            await NextAsync(Actions.PRIVACY_POLICY_ACCEPTED);
                        break;
                    case Actions.PRIVACY_POLICY_ACCEPTED:
                        // The terms page needs both conditions, so a user who never accepted but
                        // for whom terms are not required skips it.
                        if (network.Authenticator.Get().LoggedUser.termsOfServiceOK == false && network.Authenticator.Get().LoggedUser.termsOfServiceRequired == true)
                        {
                            await App.NavigationService.NavigateAsyncWithClear(new TermsOfServicePage(false), true);
                        }
                        else
                            await NextAsync(Actions.TERMS_OF_SERVICE_ACCEPTED);
                        break;
                    case Actions.TERMS_OF_SERVICE_ACCEPTED:
                        if (network.Authenticator.Get().LoggedUser.hasToChangeUsername())
                        {
                            await App.NavigationService.NavigateAsyncWithClear(new ChangeUsernameAndPasswordPage(), true);
                        }
                        else
                            await NextAsync(Actions.CHANGE_CREDENTIALS_SUCCESS);
                        break;
                    case Actions.CHANGE_CREDENTIALS_SUCCESS:
                        if (network.Authenticator.Get().LoggedUser.requiredUserData())
                        {
                            await App.NavigationService.NavigateAsyncWithClear(new CompleteUserPage(), true);
                        }
                        else
                            await NextAsync(Actions.COMPLETE_USER_SUCCESS);
                        break;
                    case Actions.COMPLETE_USER_SUCCESS:
                        // This is the end of the chain: instead of opening a page, it hands off to
                        // a new MainLoadingViewModel to reclaim the device.
                        await new MainLoadingViewModel().ReclaimDevice();
                        break;
                    case Actions.SIGN_UP:
                        // Unlike every other step, sign-up pushes onto the existing stack instead
                        // of clearing it.
                        await App.NavigationService.NavigateAsync(new SignUpPage(null), true);
                        break;
                    default:
                        // Reached only for values outside the declared enum members.
                        throw new ArgumentOutOfRangeException(nameof(obj), obj, "Action not supported");
                }
            }

            /// <summary>
            /// The class has no fields, so a fresh instance on each call behaves the same as a
            /// shared one.
            /// </summary>
            public static Login Get()
            {
                return new Login();
            }
        }
    }
}
