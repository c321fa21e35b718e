using System;
using MS.Internal.Hoolie;

namespace MS.Internal.Hoolie
{
	/// <summary>
	/// Low-level keyboard hook.
	/// </summary>
	public class KeyboardLLHook : WindowHook, IKeyboardHook
	{
		/// <summary>
		/// Returning false from a handler stops the key from reaching other hooks and applications.
		/// </summary>
		public delegate Boolean KeyLLEventHandler(Object sender, KeyLLEventArgs e);

		/// <summary>
		/// Number of handlers attached to the key events.
		/// </summary>
		private int eventCounter;

		#region events

		private event KeyLLEventHandler KeyLLDown;

		private event KeyLLEventHandler KeyLLUp;

        #endregion

        #region Public Methods

		// This function will increment the counter by 2
		public void AddOnKeyLLAll(KeyLLEventHandler handler)
		{
			this.AddOnKeyLLDown(handler);
			this.AddOnKeyLLUp(handler);
		}

		// This function will increment the counter by 1
		public void AddOnKeyLLDown(KeyLLEventHandler handler)
		{        	
			this.KeyLLDown += handler;
            IncrementEventCounter();
		}

		// This function will increment the counter by 1
		public void AddOnKeyLLUp(KeyLLEventHandler handler)
		{
			this.KeyLLUp += handler;
            IncrementEventCounter();
		}

		// This function will decrement the counter by 2
		public void RemoveOnKeyLLAll(KeyLLEventHandler handler)
		{
			this.RemoveOnKeyLLDown(handler);
			this.RemoveOnKeyLLUp(handler);
		}

		// This function will decrement the counter by 1
		public void RemoveOnKeyLLDown(KeyLLEventHandler handler)
		{
			this.KeyLLDown -= handler;
			DecrementEventCounter();
		}

		// This function will decrement the counter by 1
		public void RemoveOnKeyLLUp(KeyLLEventHandler handler)
		{
            this.KeyLLUp -= handler;
			DecrementEventCounter();
		}
        #endregion

		
        /// <summary>
		/// This class will hold all the data relative to a keyboard event
		/// </summary>
		public class KeyLLEventArgs : EventArgs
		{
			/// <summary>
			/// Time in milliseconds since system started.
			/// </summary>
			internal int time;
			
			/// <summary>
			/// Extra info from the message.
			/// </summary>
			internal IntPtr dwExtraInfo;

			/// <summary>
			/// Scan code of the key that was pressed.
			/// </summary>
			internal int scanCode;

			/// <summary>
			/// Flags relative to the message.
			/// </summary>
			internal int flags;

			/// <summary>
			/// Message that created the event.
			/// </summary>
			internal int message;

			/// <summary>
			/// Virtual key code of the key pressed.
			/// </summary>
			internal int keyValue;

			/// <summary>
			/// Key data for the keys pressed, combined with the modifier flags.
			/// </summary>
			internal int keyData;

            /// <summary>
            /// Key modifiers like shift, control and alt
            /// </summary>
            internal KeyModifiers modifiers;

            /// <summary>
            /// Indicate if the shift key was pressed during this event 
            /// </summary>
            internal Boolean shift;

            /// <summary>
            /// Indicate if the control key was pressed during this event 
            /// </summary>
            internal Boolean control;

            /// <summary>
            /// Indicate if the alt key was pressed during this event 
            /// </summary>
            internal Boolean alt;
            
			/// <summary>
			/// Create a new KeyLLEventArgs with the specific data passed.
			/// </summary>
			/// <param name="keyboard">Informnation about the key event itself(i.e. which key)</param>
			/// <param name="message">The message that triggered the event.</param>
			internal KeyLLEventArgs(Win32.KBDLLHOOKCLASS keyboard, int message)
			{
				this.time = keyboard.time;
				this.dwExtraInfo = keyboard.dwExtraInfo;
				this.scanCode = keyboard.scanCode;
				this.flags = keyboard.flags;
				this.message = message;
				this.keyValue = keyboard.vkCode;
                // keyData starts as the bare virtual key, and CreateKeyLLEventArgs ORs the
                // modifier bits into it afterwards.
                this.keyData = keyboard.vkCode;
				
                this.shift = this.control = this.alt = false;           
            }
            
			/// <summary>
			/// Indicate if the alt key was pressed. 
			/// </summary>
			public Boolean Alt
			{
				get
				{
					return this.alt;
				}
			}

			/// <summary>
			/// Indicate if the control key was pressed. 
			/// </summary>
			public Boolean Control
			{
				get
				{
					return this.control;
				}
			}

			/// <summary>
			/// Extra Infor relative to the Keys.
			/// </summary>
			public IntPtr ExtraInfo
			{
				get
				{
					return this.dwExtraInfo;
				}
			}

			/// <summary>
			/// Flags passed on the keyboard event.
			/// </summary>
			public int Flags
			{
				get
				{
					return this.flags;
				}
			}

			/// <summary>
			/// Key Data for Keys combination with modifiers.
			/// </summary>
            public int KeyData
			{
				get
				{
					return this.keyData;
				}
			}

			/// <summary>
			/// Value of the Keys.
			/// </summary>
			public int KeyValue
			{
				get
				{
					return this.keyValue;
				}
			}

			/// <summary>
			/// Message generated by this events.
			/// </summary>
			public int Message
			{
				get
				{
					return this.message;
				}
			}

			/// <summary>
			/// Scancode of the keys pressed.
			/// </summary>
			public int ScanCode
			{
				get
				{
					return this.scanCode;
				}
			}

            /// <summary>
            /// Indicate if the shift key was pressed during this event 
            /// </summary>
            public Boolean Shift
			{
				get
				{
					return this.shift;
				}
			}

			/// <summary>
			/// Time stamp of the event in milliseconds since system started.
			/// </summary>
			public int Time
			{
				get
				{
					return this.time;
				}
            }

            /// <summary>
            /// Indicate all modifiers pressed during this event 
            /// </summary>
            public KeyModifiers Modifiers
            {
                get
                {
                    return this.modifiers;
                }
            }

		}

		/// <summary>
		/// Creates a new KeyboardLLHook object.
		/// </summary>
        public KeyboardLLHook(int threadId) : 
            base(Win32.HookType.WH_KEYBOARD_LL, threadId, typeof(Win32.KBDLLHOOKCLASS))
		{
			this.eventCounter = 0;
		}

		/// <summary>
		/// Increment the call counter and instal the hook if necesary.
		/// </summary>
		private void IncrementEventCounter()
		{        	
			// Increment the number of hooks in anticipation of a successful install
			if ((this.eventCounter += 1) == 1)
			{
                // Only the change from 0 to 1 installs the hook, so extra subscribers share a
                // single native hook.
                AddOnHookEvent(new HookEventHandler(this.ProcessHookData));
			}
        }

		/// <summary>
		/// Final hook processing for the key down method
		/// </summary>
		/// <param name="raw">Key down data</param>
		private Boolean OnKeyLLDown(HookEventArgs raw)
		{
            // With no subscribers the key passes through, because true means the next hook is
            // called.
            return (this.KeyLLDown == null) ? 
                (true) : (this.InvokeAll(this.KeyLLDown, raw));			
		}

		/// <summary>
		/// Final hook processing for the Key Up Method
		/// </summary>
		/// <param name="raw">Key up data</param>
        private Boolean OnKeyLLUp(HookEventArgs raw)
		{
            return (this.KeyLLUp == null) ?
                (true) : (this.InvokeAll(this.KeyLLUp, raw));					
		}

		/// <summary>
		/// Calls every handler; the key passes through only when none of them blocks it.
		/// </summary>
		private Boolean InvokeAll(KeyLLEventHandler handlers, HookEventArgs raw)
		{
			Boolean result = true;
			KeyLLEventArgs e = CreateKeyLLEventArgs(raw);
			foreach (KeyLLEventHandler handler in handlers.GetInvocationList())
			{
				result &= handler(this, e);
			}
			return result;
		}

      

        /// <summary>
		/// Create a new KeyLLEventArgs object
		/// </summary>
        /// <param name="raw">Raw hook data with the message and the keyboard information.</param>
		/// <returns>A new KeyLLEventArgs object</returns>
		private KeyLLEventArgs CreateKeyLLEventArgs(HookEventArgs raw)
		{
            Win32.KBDLLHOOKCLASS data = (Win32.KBDLLHOOKCLASS)raw.LParam;
            int message = (int)raw.WParam;

            KeyLLEventArgs e = new KeyLLEventArgs(data, message);

            e.modifiers = raw.Modifiers;

            if ((KeyModifiers.Alt == (KeyModifiers.Alt & e.modifiers)))
            {
                e.alt = true;
                // keyData combines the virtual key code with the modifier bits, so Control+C gives
                // 0x20000043.
                e.keyData |= (int)KeyModifiers.Alt;
            }

            if ((KeyModifiers.Control == (KeyModifiers.Control & e.modifiers)))
            {
                e.control = true;
                e.keyData |= (int)KeyModifiers.Control;
            }

            if ((KeyModifiers.Shift == (KeyModifiers.Shift & e.modifiers)))
            {
                e.shift = true;
                e.keyData |= (int)KeyModifiers.Shift;
            }

            return e;
        }

    
        /// <summary>
		/// Decrement the call counter and remove the hook if necesary.
		/// </summary>
		private void DecrementEventCounter()
		{
			// The hook is removed when the count reaches 0; extra removals push it negative, and
			// it is then reset to 0 so a later add still reinstalls the hook.
			if ((this.eventCounter -= 1) == 0)
			{
                RemoveOnHookEvent(new HookEventHandler(this.ProcessHookData));
			}

			if (0 > this.eventCounter)
			{ 
				this.eventCounter = 0;
			}
		}

        /// <summary>
		/// Method that should handle the event data from the native window
		/// </summary>
		/// <param name="sender">Instance of the WindowHook</param>
		/// <param name="e">Event Data relative to the hook</param>
		/// <returns>False if no further processing is needed and hook and the rest of hooks will be skip. True otherwise.</returns>
		protected override Boolean ProcessHookData(object sender, HookEventArgs e)
		{
		    Boolean result = true;

			// Lock call as we are dealing with global hooks state
			lock(this)
			{
				// When a key down or key up occurs we call the related event
				switch ((int)e.WParam)
				{
					// The SYS variants cover keys pressed with Alt or F10, so they are treated the
					// same as normal key messages.
					case (int)Win32.Message.WM_KEYDOWN:
					case (int)Win32.Message.WM_SYSKEYDOWN:
                        result = this.OnKeyLLDown(e);
						break;
										
					case (int)Win32.Message.WM_KEYUP:
					case (int)Win32.Message.WM_SYSKEYUP:
                        result = this.OnKeyLLUp(e);
                        break;

					// Any other message passes through unchanged, because result stays true.
					default: // Needed to avoid Warning
						break;
				}
			}

			return result;
		}		
	}
}
