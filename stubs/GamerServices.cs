// Stand-in for XNA 3.1's Microsoft.Xna.Framework.GamerServices (the guide, sign-in and the
// marketplace), which MonoGame does not have. Only the members the game calls are here.
using System;
using System.Collections.Generic;
using System.Threading;
using Microsoft.Xna.Framework.Storage;

namespace Microsoft.Xna.Framework.GamerServices
{
    /// <summary>
    /// The guide. There is no overlay and no store here: the game stays in trial mode.
    /// </summary>
    public static class Guide
    {
        /// <summary>
        /// The purchase check: true, as nothing here can sell the game.
        /// </summary>
        public static bool IsTrialMode
        {
            get { return true; }
        }

        /// <summary>
        /// There is no guide overlay to be shown.
        /// </summary>
        public static bool IsVisible
        {
            get { return false; }
        }

        /// <summary>
        /// There is no marketplace: nothing is sold and the game stays in trial.
        /// </summary>
        public static void ShowMarketplace(PlayerIndex player)
        {
        }

        /// <summary>
        /// Picks this machine's one storage device at once and calls the callback.
        /// </summary>
        public static IAsyncResult BeginShowStorageDeviceSelector(AsyncCallback callback, object state)
        {
            IAsyncResult result = new StorageDeviceSelection(state);
            if (callback != null)
                callback(result);
            return result;
        }

        public static StorageDevice EndShowStorageDeviceSelector(IAsyncResult result)
        {
            return StorageDevice.Local;
        }

        class StorageDeviceSelection : IAsyncResult
        {
            readonly object state;
            readonly ManualResetEvent done = new ManualResetEvent(true);

            public StorageDeviceSelection(object state) { this.state = state; }
            public object AsyncState { get { return state; } }
            public WaitHandle AsyncWaitHandle { get { return done; } }
            public bool CompletedSynchronously { get { return true; } }
            public bool IsCompleted { get { return true; } }
        }
    }

    /// <summary>
    /// A gamer signed in on a controller. No sign-in service here, so there are none.
    /// </summary>
    public class SignedInGamer
    {
        public static readonly List<SignedInGamer> SignedInGamers = new List<SignedInGamer>();

        public PlayerIndex PlayerIndex { get; set; }
        public string Gamertag { get; set; }
    }

    /// <summary>
    /// In XNA it pumps the gamer services; here it is a plain game component.
    /// </summary>
    public class GamerServicesComponent : GameComponent
    {
        public GamerServicesComponent(Game game) : base(game)
        {
        }
    }
}
