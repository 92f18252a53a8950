// Stand-in for a game pad, which these machines lack: a virtual game controller that SDL makes inside the
// game's process. GamePad.GetState(PlayerIndex.One) reads it like a real pad; Set moves all its buttons,
// sticks and triggers at once.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace Beware_of_the_Penguins
{
    public class VirtualGamePad
    {
        private const string Sdl = "libSDL2-2.0.so.0";

        private static readonly Dictionary<Buttons, Int32> ButtonNumbers = new Dictionary<Buttons, Int32>
        {
            { Buttons.A, 0 }, { Buttons.B, 1 }, { Buttons.X, 2 }, { Buttons.Y, 3 }, { Buttons.Back, 4 },
            { Buttons.BigButton, 5 }, { Buttons.Start, 6 }, { Buttons.LeftStick, 7 }, { Buttons.RightStick, 8 },
            { Buttons.LeftShoulder, 9 }, { Buttons.RightShoulder, 10 }, { Buttons.DPadUp, 11 },
            { Buttons.DPadDown, 12 }, { Buttons.DPadLeft, 13 }, { Buttons.DPadRight, 14 }
        };

        private readonly IntPtr _joystick;

        [DllImport(Sdl)]
        private static extern Int32 SDL_SetHint(string name, string value);

        [DllImport(Sdl)]
        private static extern Int32 SDL_JoystickAttachVirtual(Int32 type, Int32 axes, Int32 buttons, Int32 hats);

        [DllImport(Sdl)]
        private static extern IntPtr SDL_JoystickOpen(Int32 deviceIndex);

        [DllImport(Sdl)]
        private static extern Int32 SDL_JoystickSetVirtualButton(IntPtr joystick, Int32 button, byte value);

        [DllImport(Sdl)]
        private static extern Int32 SDL_JoystickSetVirtualAxis(IntPtr joystick, Int32 axis, Int16 value);

        [DllImport(Sdl)]
        private static extern void SDL_JoystickUpdate();

        public VirtualGamePad()
        {
            SDL_SetHint("SDL_JOYSTICK_ALLOW_BACKGROUND_EVENTS", "1");
            _joystick = SDL_JoystickOpen(SDL_JoystickAttachVirtual(1, 6, ButtonNumbers.Count, 0));
            Set(new GamePadState());
        }

        public void Set(GamePadState state)
        {
            foreach (var button in ButtonNumbers)
            {
                SDL_JoystickSetVirtualButton(_joystick, button.Value, (byte)(state.IsButtonDown(button.Key) ? 1 : 0));
            }

            SetAxis(0, state.ThumbSticks.Left.X);
            SetAxis(1, -state.ThumbSticks.Left.Y);
            SetAxis(2, state.ThumbSticks.Right.X);
            SetAxis(3, -state.ThumbSticks.Right.Y);
            SetAxis(4, state.Triggers.Left * 2 - 1);
            SetAxis(5, state.Triggers.Right * 2 - 1);

            SDL_JoystickUpdate();
        }

        private void SetAxis(Int32 axis, Single value)
        {
            value = MathHelper.Clamp(value, -1, 1);
            SDL_JoystickSetVirtualAxis(_joystick, axis, (Int16)(value < 0 ? value * 32768 : value * 32767));
        }
    }
}
