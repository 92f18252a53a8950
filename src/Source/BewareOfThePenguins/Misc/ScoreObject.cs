/*
 * Holds one player's score record (id, name, kills, level, difficulty and time of last kill) in a
 * shape suited to XML serialization, with the last kill time stored as raw ticks. Id and Name fill
 * themselves on first read. The name can be set through the Guide's asynchronous on-screen
 * keyboard.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;

namespace Beware_of_the_Penguins
{
	public class ScoreObject
	{
		private const string DefaultName = "..........................................";

		private string _id;
		private string _name;
		private int _kills;
		private int _level;
		private int _dificulty;

		public long LastKillTimeTicks;

		private IAsyncResult _kbResult;

		public string Id
		{
			// Reading a null Id creates and keeps a new GUID, so after Reset the next read issues
			// a fresh one.
			get { return _id ?? ( Id = Guid.NewGuid().ToString() ); }
			set { _id = value; }
		}
		public string Name
		{
			get { return _name ?? ( Name = DefaultName ); }
			set { _name = value; }
		}
		public int Kills
		{
			// Reads clamp to 0..9999, so a stored 12000 reads as 9999 while the field keeps 12000.
			get { return (int)MathHelper.Clamp( _kills, 0, 9999f ); }
			set { _kills = value; }
		}
		public int Level
		{
			get { return (int)MathHelper.Clamp( _level, 0, 9999f ); }
			set { _level = value; }
		}
		public int Dificulty
		{
			get { return _dificulty; }
			set { _dificulty = value; }
		}

		[System.Xml.Serialization.XmlIgnore]
		public TimeSpan LastKillTime
		{
			get { return new TimeSpan( LastKillTimeTicks ); }
			set { LastKillTimeTicks = value.Ticks; }
		}

		public void PromptForPlayername( PlayerIndex playerIndex, string title, string description )
		{
			try
			{
				// The placeholder name is offered as an empty field, and a real name is offered
				// for editing.
				var d = Name == DefaultName ? "" : Name;
				_kbResult = Guide.BeginShowKeyboardInput( playerIndex, title, description, d, EndInput, null );
			}
			catch
			{
			}
		}

		private void EndInput( IAsyncResult ar )
		{
			try
			{
				// Empty input keeps the current name, and any Guide error is swallowed.
				var s = Guide.EndShowKeyboardInput( _kbResult );
				if (!string.IsNullOrEmpty(s))
					Name = s;
			}
			catch
			{
			}
		}

		public void Reset()
		{
			Id = null;
			Kills = 0;
			Level = 1;
			LastKillTime = TimeSpan.Zero;
		}
	}
}
