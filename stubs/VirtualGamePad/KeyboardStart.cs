// The start for machines without a game pad: runs the game with the VirtualGamePad stand-in, which the
// keyboard of the game's window moves (the keys are listed in the README).
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace Beware_of_the_Penguins
{
    internal class KeyboardStart : GameComponent
    {
        private static readonly Dictionary<Keys, Buttons> KeyButtons = new Dictionary<Keys, Buttons>
        {
            { Keys.Space, Buttons.A }, { Keys.Escape, Buttons.B }, { Keys.X, Buttons.X }, { Keys.Enter, Buttons.Start },
            { Keys.Q, Buttons.LeftShoulder }, { Keys.E, Buttons.RightShoulder }, { Keys.Up, Buttons.DPadUp },
            { Keys.Down, Buttons.DPadDown }, { Keys.Left, Buttons.DPadLeft }, { Keys.Right, Buttons.DPadRight }
        };

        private readonly VirtualGamePad _gamePad = new VirtualGamePad();

        private KeyboardStart(Game game) : base(game)
        {
        }

        public override void Update(GameTime gameTime)
        {
            var keys = Keyboard.GetState();
            Func<Keys, Single> key = k => keys.IsKeyDown(k) ? 1 : 0;

            _gamePad.Set(new GamePadState(new Vector2(key(Keys.D) - key(Keys.A), key(Keys.W) - key(Keys.S)),
                                          new Vector2(key(Keys.L) - key(Keys.J), key(Keys.I) - key(Keys.K)),
                                          key(Keys.LeftShift), key(Keys.F),
                                          KeyButtons.Where(k => keys.IsKeyDown(k.Key)).Select(k => k.Value).ToArray()));
        }

        private static void Main()
        {
            using (var game = new BewareOfThePenguins())
            {
                game.Components.Add(new KeyboardStart(game));
                game.Run();
            }
        }
    }
}
