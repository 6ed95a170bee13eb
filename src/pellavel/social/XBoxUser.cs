/*
 * Presents an Xbox user with fixed values: every status property is true, the id and tag are
 * constant strings, and the picture and token are null. Init, SignIn, SignInSilent and PickUser
 * finish synchronously, the sign-in paths raising OnUserSignedIn with Success, while the token and
 * session requests answer false with a message. OnUserSignedOut is never raised here.
 */
using System;
using UnityEngine;

namespace pellavel.social
{
    public class XBoxUser
    {
        public bool hasUser { get { return true; } }
        public bool signedIn { get { return true; } }
        public bool multiplayerAllowed { get { return true; } }
        public bool crossplayAllowed { get { return true; } }

        public string id { get { return "xbox-user-id"; } }
        public string gameTag { get { return "xbox-user-tag"; } }
        public Texture2D userPicture { get { return null; } }

        public IXBoxToken token { get { return null; } }

        public event Action<XBoxUser> OnUserSignedOut;
        public event Action<XBoxUser, XboxSignInStatus> OnUserSignedIn;

        public async void Init(Action onInit)
        {
            onInit();
        }

        public async void SignInSilent()
        {
            OnUserSignedIn?.Invoke(this, XboxSignInStatus.Success);
        }

        public async void SignIn()
        {
            OnUserSignedIn?.Invoke(this, XboxSignInStatus.Success);
        }

        public async void GetXSTSToken(Action<bool, string> callback)
        {
            callback?.Invoke(false, "not implemented");
        }

        public async void CreateMultiplayerSession(string customProperties, Action<bool, string> callback)
        {
            callback?.Invoke(false, "not implemented");
        }

        /// <summary>
        /// onPicked runs before OnUserSignedIn is raised.
        /// </summary>
        public async void PickUser(Action<bool> onPicked = null)
        {
            onPicked?.Invoke(true);
            OnUserSignedIn?.Invoke(this, XboxSignInStatus.Success);
        }

        public void Update()
        {
        }
    }
}
