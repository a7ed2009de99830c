/*
 * Declares Google sign-in callbacks for a returned token, a failure with message and exception, a
 * cancellation and a button click.
 */
using System;
using Selsavia.Core.Models;

namespace Selsavia.Core.Interfaces
{
    public interface IGoogleAuthenticationDelegate
    {
        void OnAuthenticationCompleted(GoogleOAuthToken token);

        void OnAuthenticationFailed(string message, Exception exception);

        void OnAuthenticationCanceled();

        void OnGoogleLoginButtonClicked();
    }
}
