// Stand-in for Microsoft.Xna.Framework.GamerServices: the Xbox LIVE sign-in, store and guide services.
// Nobody signs in and nothing is sold: the store answers that the game is not bought (trial mode).
// The guide's keyboard asks on the console and reads a line of standard input; its message box prints.
// Callbacks of the Begin... calls run on the game's thread, from GamerServicesDispatcher.Update.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Microsoft.Xna.Framework.GamerServices
{
    public enum MessageBoxIcon
    {
        None,
        Error,
        Warning,
        Alert
    }

    public class GamerServicesComponent : GameComponent
    {
        public GamerServicesComponent(Game game) : base(game)
        {
        }

        public override void Update(GameTime gameTime)
        {
            GamerServicesDispatcher.Update();
        }
    }

    public static class GamerServicesDispatcher
    {
        private static readonly ConcurrentQueue<GuideAsyncResult> _completed = new ConcurrentQueue<GuideAsyncResult>();

        internal static void Complete(GuideAsyncResult result, object value)
        {
            result.Result = value;
            result.IsCompleted = true;
            ((ManualResetEvent)result.AsyncWaitHandle).Set();
            _completed.Enqueue(result);
        }

        public static void Update()
        {
            while (_completed.TryDequeue(out var result))
            {
                result.Callback?.Invoke(result);
                if (result.Visible)
                    Interlocked.Decrement(ref Guide.Shown);
            }
        }
    }

    internal class GuideAsyncResult : IAsyncResult
    {
        public readonly AsyncCallback Callback;
        public readonly bool Visible;
        public object Result;

        public GuideAsyncResult(AsyncCallback callback, object state, bool visible = false)
        {
            Callback = callback;
            AsyncState = state;
            Visible = visible;
        }

        public object AsyncState { get; }
        public WaitHandle AsyncWaitHandle { get; } = new ManualResetEvent(false);
        public bool CompletedSynchronously => false;
        public bool IsCompleted { get; set; }
    }

    public static class Guide
    {
        internal static int Shown;

        public static bool IsTrialMode { get; private set; } = true;

        public static bool IsVisible => Shown > 0;

        private static GuideAsyncResult Show(AsyncCallback callback, object state)
        {
            Interlocked.Increment(ref Shown);
            return new GuideAsyncResult(callback, state, true);
        }

        public static void ShowSignIn(int paneCount, bool onlineOnly)
        {
            Console.WriteLine("Sign in to Xbox LIVE: there is no Xbox LIVE here, nobody signs in.");
        }

        public static void ShowMarketplace(PlayerIndex player)
        {
            Console.WriteLine("Marketplace: there is no store here, nothing is sold.");
        }

        public static IAsyncResult BeginShowMessageBox(string title, string text, IEnumerable<string> buttons, int focusButton,
                                                       MessageBoxIcon icon, AsyncCallback callback, object state)
        {
            Console.WriteLine(title + ": " + text);
            var result = Show(callback, state);
            // The box completes at once with a null result, so EndShowMessageBox returns null, the
            // value XNA gives for a cancelled box. There is no check on the button count and no
            // GuideAlreadyVisibleException, both of which XNA has.
            GamerServicesDispatcher.Complete(result, null);
            return result;
        }

        public static int? EndShowMessageBox(IAsyncResult result)
        {
            return (int?)((GuideAsyncResult)result).Result;
        }

        public static IAsyncResult BeginShowKeyboardInput(PlayerIndex player, string title, string description, string defaultText,
                                                          AsyncCallback callback, object state)
        {
            // Opening a keyboard while the guide is already visible is allowed here; XNA throws
            // GuideAlreadyVisibleException in that case.
            var result = Show(callback, state);
            Task.Run(() =>
            {
                Console.WriteLine(title + ": " + description + " [" + defaultText + "]");
                GamerServicesDispatcher.Complete(result, Console.ReadLine());
            });
            return result;
        }

        public static string EndShowKeyboardInput(IAsyncResult result)
        {
            result.AsyncWaitHandle.WaitOne();
            return (string)((GuideAsyncResult)result).Result;
        }
    }

    public class GamerPrivileges
    {
        /// <summary>
        /// Always false in this stub, since nothing sets it; XNA reports the signed-in profile's
        /// actual privilege.
        /// </summary>
        public bool AllowPurchaseContent { get; }
    }

    public class GameDefaults
    {
        /// <summary>
        /// Always false in this stub, whatever the player's setting, unlike XNA, which reads it
        /// from the profile.
        /// </summary>
        public bool InvertYAxis { get; }
    }

    public class Gamer
    {
        public static SignedInGamerCollection SignedInGamers { get; } = new SignedInGamerCollection();
    }

    public class SignedInGamer : Gamer
    {
        public PlayerIndex PlayerIndex { get; }
        public GamerPrivileges Privileges { get; } = new GamerPrivileges();
        public GameDefaults GameDefaults { get; } = new GameDefaults();
    }

    public class SignedInGamerCollection : ReadOnlyCollection<SignedInGamer>
    {
        public SignedInGamerCollection() : base(new List<SignedInGamer>())
        {
        }

        public SignedInGamer this[PlayerIndex index] => this.FirstOrDefault(g => g.PlayerIndex == index);
    }
}
