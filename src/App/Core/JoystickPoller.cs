using OpenTK.Input;

namespace App.Core
{
    /// <summary>
    /// Tracks up to four joystick slots between polls, raises connect and disconnect events, and
    /// turns each player's stick, buttons and hat into direction and fire flags.
    /// </summary>
    public class JoystickPoller : IJoystickSource
    {
        // Define some thresholds that the joystick must exceed to register
        private const float POSITIVE_SENSITIVITY = 0.25f;
        /// <summary>
        /// An axis must go past ±0.25 to count as a direction. For example, 0.2 reads as centred
        /// and 0.3 reads as pushed.
        /// </summary>
        private const float NEGATIVE_SENSITIVITY = -0.25f;

        // Define the max number of joysticks we can plug in
        private const int MAX_JOYSTICKS = 4;

        // Initialize events
        private event JoystickChangedHandler joystickAdded;
        private event StatusHandler joystickRemoved;

        /// <summary>
        /// Handlers added here are called with the slot index and its capabilities each time a
        /// joystick connects.
        /// </summary>
        public void AddConnectedHandler(JoystickChangedHandler handler)
        {
            joystickAdded += handler;
        }

        public void RemoveConnectedHandler(JoystickChangedHandler handler)
        {
            joystickAdded -= handler;
        }

        /// <summary>
        /// Handlers added here are called with the slot index each time a joystick disconnects.
        /// </summary>
        public void AddDisconnectedHandler(StatusHandler handler)
        {
            joystickRemoved += handler;
        }

        public void RemoveDisconnectedHandler(StatusHandler handler)
        {
            joystickRemoved -= handler;
        }

        // If the joystick disconnects, then we can replace it
        private int player1Slot = -1, player2Slot = -1;

        // Store joystick states
        private JoystickState[] prevJoystickState;
        // Store limits
        private JoystickCapabilities[] caps;

        // Initializer
        public JoystickPoller()
        {
            // Allocate the two arrays to hold the max number of joysticks
            prevJoystickState = new JoystickState[MAX_JOYSTICKS];
            caps = new JoystickCapabilities[MAX_JOYSTICKS];
        }

        // Handle joystick events
        public void Poll()
        {
            // Iterate
            for (int i = 0; i < MAX_JOYSTICKS; i++)
            {
                // Update all joysticks
                JoystickState state = Joystick.GetState(i);
                // Check if this joystick was initialized
                // or if the state has changed
                if (!state.Equals(prevJoystickState[i]))
                {
                    // If the joystick was never on or was off
                    // and is supposed to be on
                    if (state.IsConnected != prevJoystickState[i].IsConnected)
                    {
                        // If we are connected
                        if (state.IsConnected)
                        {
                            // Initialize joystick
                            caps[i] = Joystick.GetCapabilities(i);
                            // Call events
                            joystickAdded?.Invoke(i, caps[i]);
                            // Replace player 1 with the first
                            // joystick if player 1 is not registered
                            if (caps[i].ButtonCount > 0)
                            {
                                // Player one always takes the first joystick with buttons that
                                // connects, and player two the next. Stick-only devices with no
                                // buttons never get a player.
                                if (player1Slot == -1)
                                {
                                    player1Slot = i;
                                }
                                else if (player2Slot == -1)
                                {
                                    player2Slot = i;
                                }
                            }
                        }
                        // If we are disconnected
                        else
                        {
                            // If we are in either of these gamepads, retire us and give the slot back to the program
                            if (i == player1Slot)
                            {
                                // A freed player slot stays empty until another joystick with
                                // buttons connects. The other player keeps its joystick and is not
                                // moved up.
                                player1Slot = -1;
                            }
                            if (i == player2Slot)
                            {
                                player2Slot = -1;
                            }

                            // Call events
                            joystickRemoved?.Invoke(i);
                        }
                    }
                    // The stored state is what ReadDirections later reads, so directions only
                    // reflect what was seen at the last Poll call.
                    prevJoystickState[i] = state;
                }
            }
        }

        /// <summary>
        /// The id must be a slot from 0 to 3 that Poll has already filled. Otherwise the
        /// capabilities are default values and no flags come back.
        /// </summary>
        public WindowHints ReadDirections(int id)
        {
            WindowHints mask = WindowHints.None;
            // Get the state of this joystick
            JoystickState state = prevJoystickState[id];
            // Get the axes of the joystick and limit it to
            // directional movement of two axes
            int num = caps[id].AxisCount;
            // At most two axes are read, so only the first stick counts. Any further axes are
            // ignored, and the loop runs once, reading axes 0 and 1.
            if (num > 2)
            {
                num = 2;
            }
            // Go over the axes by two and change the flags
            for (int i = 0; i < num; i += 2)
            {
                // Axis 0 is taken as horizontal and axis 1 as vertical. A positive y sets the same
                // flag as hat down.
                float x = state.GetAxis((JoystickAxis)i);
                float y = state.GetAxis((JoystickAxis)(i + 1));
                // Left and right movement
                if (x > POSITIVE_SENSITIVITY)
                {
                    // The stick and the hat share the same direction flags, so pushing either one
                    // gives the same result.
                    mask |= WindowHints.Visible;
                }
                else if (x < NEGATIVE_SENSITIVITY)
                {
                    mask |= WindowHints.Floating;
                }
                // Up and down movement
                if (y > POSITIVE_SENSITIVITY)
                {
                    mask |= WindowHints.Decorated;
                }
                else if (y < NEGATIVE_SENSITIVITY)
                {
                    mask |= WindowHints.Resizable;
                }
            }
            // Iterate over every button that is pressed and turn on the flag
            int limit = caps[id].ButtonCount;
            for (int i = 0; i < limit; i++)
            {
                // Only buttons 0 to 7 have flags. Pressing a higher button changes nothing.
                if (state.GetButton((JoystickButton)i) == ButtonState.Pressed)
                {
                    if (i == 0)
                    {
                        mask |= WindowHints.Focused;
                    }
                    else if (i == 1)
                    {
                        mask |= WindowHints.Maximized;
                    }
                    else if (i == 2)
                    {
                        mask |= WindowHints.Transparent;
                    }
                    else if (i == 3)
                    {
                        mask |= WindowHints.Topmost;
                    }
                    else if (i == 4)
                    {
                        mask |= WindowHints.AutoIconify;
                    }
                    else if (i == 5)
                    {
                        mask |= WindowHints.CenterCursor;
                    }
                    else if (i == 6)
                    {
                        mask |= WindowHints.Focusable;
                    }
                    else if (i == 7)
                    {
                        mask |= WindowHints.Vsync;
                    }
                }
            }
            // Check the hats on the joystick
            limit = caps[id].HatCount;
            // Every hat is read, and their directions are OR-ed together with the stick's.
            for (int i = 0; i < limit; i++)
            {
                // Get the state of the hat on the joystick
                JoystickHatState hat = state.GetHat((JoystickHat)i);
                // Left and right
                if (hat.IsRight)
                {
                    mask |= WindowHints.Visible;
                }
                else if (hat.IsLeft)
                {
                    mask |= WindowHints.Floating;
                }
                // Up and down
                if (hat.IsDown)
                {
                    mask |= WindowHints.Decorated;
                }
                else if (hat.IsUp)
                {
                    mask |= WindowHints.Resizable;
                }
            }
            return mask;
        }

        /// <summary>
        /// A player with no joystick assigned gets an empty mask.
        /// </summary>
        public void ReadPlayers(out WindowHints player1, out WindowHints player2)
        {
            // Set the individual masks
            player1 = WindowHints.None;
            player2 = WindowHints.None;
            // Player 1 is present, give the state of the first joystick
            if (player1Slot != -1)
            {
                player1 = ReadDirections(player1Slot);
            }
            // Player 2 is present, give the state of the second joystick
            if (player2Slot != -1)
            {
                player2 = ReadDirections(player2Slot);
            }
        }
    }
}
