using UnityEngine;

namespace GooglePlayGames.BasicApi
{
    /// <summary>
    /// A delegate that encrypts and returns the encrypted byte array that is
    /// provided by the first argument.
    /// </summary>
    ///
    ///
    /// <param name="encrypt">If set to <c>true</c> encrypt.</param>
    public delegate byte[] BufferEncrypter(bool encrypt, byte[] data);

    /// <summary>
    /// Callback to listen for invitations received. The paremeters are: the
    /// <see cref= "GooglePlayGames.BasicApi.Multiplayer.Invitation"/> that was received; and
    /// a bool indicating if the game is auto-accepting, based on calling
    /// <see cref= "GooglePlayGames.Android.PlayGamesPlatformConfiguration.SetShouldAutoAccept"/>.
    /// In case the value is true, the game will automatically accept the invitation
    /// and it <b>should not display it to the user</b>. You can, however, call
    /// <see cref= "GooglePlayGames.BasicApi.Multiplayer.Invitation.Accept"/>  on the given invitation object.
    /// Note that in either case, you can call
    /// <see cref= "GooglePlayGames.BasicApi.Multiplayer.Invitation.Accept"/> or
    /// <see cref= "GooglePlayGames.BasicApi.Multiplayer.Invitation.Decline"/> on the object.
    /// <seealso cref= "GooglePlayGames.Android.PlayGamesPlatformConfiguration.SetShouldAutoAccept"/>
    /// <seealso cref= "GooglePlayGames.BasicApi.Multiplayer.Invitation"/>
    /// </summary>
    public delegate void InvitationReceivedDelegate(GooglePlayGames.BasicApi.Multiplayer.Invitation invitation, bool shouldAutoAccept);
}
