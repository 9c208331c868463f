/*
 * Runs a text adventure inside a WPF user control. A typed line reaches textBox1_KeyDown,
 * input_command turns it into a verb index and a noun, do_command passes them to a verb_ method,
 * and show_room then rebuilds the room text. All game state lives in shared fields: the room of
 * each object in ob, the map in p, the current room cp, and a few flags. Replies build up in
 * szActionDescription, which OnRender draws above the input box and below the room text. Room 22
 * stands for the player's hands and room 0 for out of play, and save and load move this state in
 * one fixed line order.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Microsoft.Win32;

namespace slake
{
	/// <summary>
	/// Interaction logic for MainUserControl.xaml
	/// </summary>
	public partial class MainUserControl : UserControl
	{
		/// <summary>
		/// A room: its description and the numbers of the rooms reached by its six exits, in the
		/// order north, south, east, west, up, down. A value of 0 means there is no exit that way,
		/// and move_dir and verb_go index exit in this same 0–5 order.
		/// </summary>
		struct place
		{
			public place(string theName, int north, int south, int east, int west, int up, int down)
			{
				name = theName;
				exit = new int[6];
				exit[0] = north;
				exit[1] = south;
				exit[2] = east;
				exit[3] = west;
				exit[4] = up;
				exit[5] = down;
			}
			public string name;
			public int[] exit;
		};

		/// <summary>
		/// An item or creature and the room it is in. The room number is its whole state, with 22
		/// meaning carried and 0 meaning gone or not yet revealed, so every puzzle works by moving
		/// objects between these numbers.
		/// </summary>
		struct adventure_object
		{
			public adventure_object(string theName, int startingRoom)
			{
				name = theName;
				room = startingRoom;
			}
			public string name;
			public int room;
		}

		/// <summary>
		/// Drives the one-in-three goose remark in show_room.
		/// </summary>
		public Random rnd = new Random();

		/// <summary>
		/// When set, adventure_over and LoadGame use it to switch the save-game menu item off and
		/// back on; while it is null the menu is left alone.
		/// </summary>
		public MainWindow owner = null;

		/// <summary>
		/// Builds the world and the first room text, and clears the action log after show_room so
		/// the log starts empty. The Tick handler is attached once here, so RetributiveStrike only
		/// has to start the timer.
		/// </summary>
		public MainUserControl()
		{
			InitializeComponent();
			initialize_game();
			show_room();
			szActionDescription = string.Empty;
			textBox1.Focus();

			explosionTimer.Tick += new EventHandler(explosionTimer_Tick);
		}

		/// <summary>
		/// Every InvalidateVisual call in this class leads here, and the whole view is redrawn from
		/// the two text fields.
		/// </summary>
		protected override void OnRender(DrawingContext drawingContext)
		{
			base.OnRender(drawingContext);

			DrawContents(drawingContext);
		}

		/// <summary>
		/// Rebuilt from scratch by show_room after each command and drawn at the top of the view.
		/// </summary>
		private string szRoomDescription;
		/// <summary>
		/// Running log of echoed commands and replies; it only grows at the end and is cut from the
		/// front by trim_action_text.
		/// </summary>
		private string szActionDescription;
		/// <summary>
		/// 0 means normal drawing; values 1–15 are the flash frames of the retributive strike.
		/// </summary>
		private int explosionStep;
		/// <summary>
		/// Ticks every 150 ms while the strike animation runs.
		/// </summary>
		private DispatcherTimer explosionTimer = new DispatcherTimer();

		/// <summary>
		/// Drops whole lines from the front until the log is at most 2048 characters, so older
		/// history scrolls away. For example, a 2100-character log whose first line is 60
		/// characters loses 61 characters and stops at 2039. If no newline is left, the loop gives
		/// up and the log stays over the limit.
		/// </summary>
		private void trim_action_text()
		{
			while (szActionDescription.Length > 2048)
			{
				int i = szActionDescription.IndexOf('\n');
				if (i == -1)
					break;

				szActionDescription = szActionDescription.Substring(i + 1);
			}
		}

		/// <summary>
		/// Rooms indexed by number; entry 0 is an empty dummy, which lets 0 mean "no exit".
		/// </summary>
		private place[] p;
		/// <summary>
		/// Objects indexed by the numbers that every verb uses; entry 0 is an unnamed dummy.
		/// </summary>
		private adventure_object[] ob;
		private int cp;
		/// <summary>
		/// River stage after digging in room 16: 1 right after the find, 2 during the following
		/// turn, and back to 0 once the stone has been swept away or taken.
		/// </summary>
		private int RV;
		/// <summary>
		/// True while the coated key sits in the iron door; it blocks taking the key and enables
		/// TURN KEY.
		/// </summary>
		bool keyInserted;
		/// <summary>
		/// Lantern fuel in turns. show_room counts it down only while the lit lantern exists, and a
		/// value of 0 tells verb_fill that the lantern is unfuelled or burnt out.
		/// </summary>
		int turnsRemaining;
		/// <summary>
		/// Set by show_room when the player meets the warrior in room 18, so the next line typed is
		/// taken as the answer to his swing and not parsed as a command.
		/// </summary>
		bool warriorTakingASwing;
		/// <summary>
		/// Ruby state on the staff: empty, "glowing" or "deformed". The word is also inserted into
		/// the staff's description.
		/// </summary>
		string rubyAdjective;

		/// <summary>
		/// Resets the whole world to the starting layout. Objects that start in room 0 are revealed
		/// later by verbs, such as the key dug from the sulfur or the gold dust left by the strike.
		/// </summary>
		void initialize_game()
		{
			// Exits are one-way lists and may loop. Room 1 leads east to 3 and room 3 leads west
			// back to 1, but the north, south and west exits of room 4 all lead back to room 4.
			p = new place[22]{
				new place("",0,0,0,0,0,0),
				new place("a clearing in the midst of a forest",5,2,3,4,0,0),
				new place("a desert wasteland",1,7,2,2,0,0),
				new place("a secluded and deserted campsite",0,0,0,1,0,0),
				new place("a dense jungle",4,4,1,4,0,0),
				new place("the entrance to an underground stronghold.\nSteps here lead downward into a small room",0,1,0,0,0,6),
				new place("the foyer of the stronghold.\nBeyond you lies complete darkness",0,16,8,0,5,0),
				new place("a desert wasteland",2,7,7,7,0,0),
				new place("the stronghold's final entry point",0,0,0,6,0,0),
				new place("a hallway laden with cobwebs",11,8,10,0,0,0),
				new place("an out-of-the-way dead-end room",0,0,0,9,0,0),
				new place("the brink of a deep pit",15,9,0,0,0,13),
				new place("the main treasury/weapons chamber",10,0,0,0,0,0),
				new place("the bottom of a sheer-walled pit",0,0,0,0,0,0),
				new place("an upward sloping corridor",0,13,0,0,15,0),
				new place("a \"T\" intersection with a warning written on the wall:\n\"Entry to the west is prohibited\"",0,11,17,18,0,0),
				new place("an uncompleted room with dirt walls.\nYou hear the trickle of a river nearby",6,0,0,0,0,0),
				new place("a cul-de-sac",0,0,0,15,0,0),
				new place("the stronghold's main guard station",19,0,15,20,0,0),
				new place("a room called the \"bird house\"",0,18,0,0,0,0),
				new place("a curved room ending in a doorway",0,0,18,0,0,0),
				new place("the last treasure room",0,20,0,0,0,0)
			};
			// The names wrapped in asterisks are the ten treasures at indices 14–23 that
			// verb_score counts. Several entries are states of one thing, such as the lantern at
			// 29, 37 and 38 or the canteen at 24 and 25, and verbs swap which of them is in play.
			ob = new adventure_object[41]{
				new adventure_object("",0),
				new adventure_object("Skeleton of a prospector",7),
				new adventure_object("Mound of white phosphorus",3),
				new adventure_object("Pile of sulfur",3),
				new adventure_object("Locked iron gate",8),
				new adventure_object("River of wine",0),
				new adventure_object("Body of previous adventurer",9),
				new adventure_object("Dead spider on 2-handed sword",0),
				new adventure_object("Thin iron door",10),
				new adventure_object("Giant boulder blocking north",13),
				new adventure_object("Leprechauns",17),
				new adventure_object("Armored warrior",18),
				new adventure_object("Carnivorous goose",19),
				new adventure_object("Large stone door",20),
				new adventure_object("* Gold dust *",0),
				new adventure_object("* Platinum pieces *",0),
				new adventure_object("* The staff \"Slake\" *",12),
				new adventure_object("* Jewelled crown *",13),
				new adventure_object("* Pot of gold *",17),
				new adventure_object("* Golden egg *",0),
				new adventure_object("* Bag of gold dust *",0),
				new adventure_object("* Silver worm statue *",21),
				new adventure_object("* Rod of pure ruby *",21),
				new adventure_object("* Magic sword *",0),
				new adventure_object("Empty canteen",7),
				new adventure_object("Canteen full of wine",0),
				new adventure_object("Dry human rib bone",0),
				new adventure_object("White phosphorus",0),
				new adventure_object("Sulfur powder",0),
				new adventure_object("Old lantern",3),
				new adventure_object("Sulfur-phosphorus mixture",0),
				new adventure_object("Key",0),
				new adventure_object("Coated key",0),
				new adventure_object("Shovel",7),
				new adventure_object("Sign",0),
				new adventure_object("Stone called \"Staffbreaker\"",0),
				new adventure_object("Empty bag",0),
				new adventure_object("Lantern filled with mixture",0),
				new adventure_object("Lit lantern",0),
				new adventure_object("2-handed sword",0),
				new adventure_object("Filled bag",0)
			};
			// Play starts in room 1, the forest clearing, with every flag cleared and the lantern
			// unfuelled.
			cp = 1;
			RV = 0;
			keyInserted = false;
			turnsRemaining = 0;
			warriorTakingASwing = false;
			rubyAdjective = string.Empty;
		}


		/// <summary>
		/// Runs after every dispatched command. It rebuilds the room text and moves on the timed
		/// effects: the river stone, the warrior's swing, the pit trap, the goose and the lantern.
		/// Side messages go to the action log, and the room itself goes to szRoomDescription.
		/// </summary>
		void show_room()
		{
			string[] szDir = new string[6]{ "North", "South", "East", "West", "Up", "Down" };
			int i;

			// This is the turn after the stone was revealed, so the player gets exactly one
			// dispatched command after the dig to take it before it is lost.
			if (RV == 2)
			{
				RV = 0;
				if (ob[35].room == 16)
				{
					ob[35].room = 0;
					szActionDescription += "The stone flowed on past you.\n";
				}
			}

			// Rooms above 7 are dark unless the lit lantern (38) is carried or lies here.
			if ((cp > 7) && (ob[38].room != 22) && (ob[38].room != cp))
			{
				szRoomDescription = "It's too dark to see!";
			}
			else
			{
				szRoomDescription = "You are in " + p[cp].name + ".";

				// printHead makes the heading appear only when at least one object is here.
				bool printHead = false;
				int column = 0;
				for (i = 1; i < ob.Length; i++)
				{
					if (ob[i].room == cp)
					{
						if (!printHead)
						{
							szRoomDescription += "  " + "Visible items:\n\n";
							printHead = true;
						}
						// Wraps before a name that would pass column 77. Each entry adds its
						// length plus 3 for the period and two spaces, so at column 70 an
						// 11-character name such as "Old lantern" starts a new line.
						if ((ob[i].name.Length + column) > 77)
						{
							szRoomDescription += "\n";
							column = 0;
						}
						szRoomDescription += ob[i].name + ".  ";
						column += ob[i].name.Length + 3;
					}
				}

				printHead = false;

				// Exits are listed in the fixed north-to-down order of szDir; a room with no exits
				// gets no heading.
				for (i = 0; i <= 5; i++)
				{
					if (p[cp].exit[i] != 0)
					{
						if (!printHead)
						{
							szRoomDescription += "\n\nObvious exits:";
							printHead = true;
						}
						szRoomDescription += " " + szDir[i];
					}
				}
			}


			// At most one of the following events fires per turn, checked in this order. The last
			// one, the goose remark, has a one-in-three chance because Next(1, 4) returns 1, 2 or
			// 3.
			if ((cp == 18) && (ob[11].room == cp))
			{
				szRoomDescription += "\nThe warrior is swinging a magic sword at you right now!";
				// textBox1_KeyDown handles the reply to this swing instead of passing it to the
				// parser.
				warriorTakingASwing = true;
			}
			else if (RV == 1)
			{
				szRoomDescription += "\nThe stone is rushing downstream quickly.";
				RV = 2;
			}
			else if ((cp == 13) && (ob[16].room != 22) && (ob[16].room != cp) && (p[cp].exit[0] == 0))
			{
				// The player is at the bottom of the pit with the staff neither carried nor here
				// and the boulder still closing the north exit, so there is no way out; a repaint
				// is requested before the modal box appears.
				this.InvalidateVisual();
				if (MessageBox.Show("I'll tell you right now, there's no way to get out of here as you're currently equipped.  But I'll give you one chance.\nDo you want to take back that last command?", "The Staff \"Slake\"", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
				{
					// "Yes" puts the player back on the brink of the pit (room 11) and describes
					// that room instead.
					cp = 11;
					show_room();
				}
				else
				{
					// "No" ends the game, and verb_quit appends its own word and the ending text.
					szActionDescription += "Very well then.  You are stranded here and die, ";
					verb_quit();
				}
			}
			else if (ob[12].room == cp && rnd.Next(1, 4) == 1)
				szRoomDescription += "\nThe goose is eyeing you hungrily.";

			// The lit lantern burns down each turn wherever it is, carried or dropped. At 0 it
			// turns back into the unfuelled old lantern in the same place, and from 20 down a
			// warning is added. With the 100 turns that verb_fill gives, the warning first appears
			// on the 80th turn.
			if (ob[38].room > 0)
			{
				--turnsRemaining;
				if (turnsRemaining == 0)
				{
					szRoomDescription += "\nYour lantern has gone out.";
					ob[29].room = ob[38].room;
					ob[38].room = 0;
				}
				else if (turnsRemaining < 21)
					szRoomDescription += "\nYour lantern is getting dim.  You'd best get it refuelled.";
			}
		}

		/// <summary>
		/// Advances the flash animation one frame per tick. After frame 15 it stops and returns to
		/// normal drawing, about 2.25 seconds in all, and shows the input box again unless the
		/// strike ended the game.
		/// </summary>
		void explosionTimer_Tick(object source, EventArgs e)
		{
			++explosionStep;
			if (explosionStep > 15)
			{
				explosionStep = 0;
				explosionTimer.Stop();
				if (!adventureIsOver)
				{
					textBox1.Visibility = Visibility.Visible;
					textBox1.Focus();
				}
			}
			this.InvalidateVisual();
		}

		private void DrawContents(DrawingContext dc)
		{
			// Even and odd steps swap white and black across the whole area, so the screen
			// flashes.
			if (explosionStep > 0)
			{
				dc.DrawRectangle(explosionStep % 2 == 0 ? Brushes.White : Brushes.Black, null, new Rect(0, 0, 2000, 2000));
				FormattedText Text = new FormattedText("RETRIBUTIVE STRIKE!", System.Globalization.CultureInfo.CurrentCulture, FlowDirection.LeftToRight, new Typeface("Verdana bold"), 16, explosionStep % 2 == 0 ? Brushes.Black : Brushes.White);
				dc.DrawText(Text, new Point(30, 30));
			}
			else
			{
				// The action log is placed by its bottom edge just above the text box, so new
				// lines push older ones upward.
				Point textBoxPosition = textBox1.TranslatePoint(new Point(0, 0), this);

				FormattedText actionText = new FormattedText(szActionDescription, System.Globalization.CultureInfo.CurrentCulture, FlowDirection.LeftToRight, new Typeface("Verdana"), 12, Brushes.Black);
				dc.DrawText(actionText, new Point(5, textBoxPosition.Y - actionText.Height - 5));

				FormattedText Text = new FormattedText(szRoomDescription, System.Globalization.CultureInfo.CurrentCulture, FlowDirection.LeftToRight, new Typeface("Verdana"), 12, Brushes.Black);
				// The room text is drawn after the log, over a white band as tall as the text,
				// which hides any log lines that have scrolled up into it; a rule is drawn
				// beneath.
				dc.DrawRectangle(Brushes.White, null, new Rect(0, 0, 2000, Text.Height + 12));
				dc.DrawText(Text, new Point(5, 5));
				dc.DrawLine(new Pen(Brushes.Black, 1), new Point(0, Text.Height + 10), new Point(2000, Text.Height + 10));

				// The prompt caption shows only while input is possible; adventure_over and the
				// strike hide the box.
				if (textBox1.Visibility == System.Windows.Visibility.Visible)
				{
					FormattedText textBoxCaption = new FormattedText("  ------> What now? ", System.Globalization.CultureInfo.CurrentCulture, FlowDirection.LeftToRight, new Typeface("Verdana"), 12, Brushes.Black);
					dc.DrawText(textBoxCaption, new Point(5, textBoxPosition.Y + 4));
				}
			}
		}

		/// <summary>
		/// Acts only on Return. The line is either the answer to the warrior's swing or a normal
		/// command; afterwards the box is cleared, the log is trimmed and the view is repainted.
		/// </summary>
		private void textBox1_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Return)
			{
				string szCommand = textBox1.Text;
				// Only an answer whose first word begins with PARR survives, and then only when
				// the dialog names the staff and the staff is carried. Success sends the warrior
				// to room 9 and leaves his magic sword (23) in this room, and any other answer is
				// fatal.
				if (warriorTakingASwing)
				{
					warriorTakingASwing = false;
					szActionDescription += "  ------> What now? " + szCommand + "\n";
					// Only the first four letters count, so "parry" and "PARR" both match.
					szCommand = (szCommand.Length <= 4) ? szCommand : szCommand.Substring(0, 4);
					if (szCommand.ToUpper() == "PARR")
					{
						WithWhatPrompt wwp = new WithWhatPrompt();
						wwp.ShowDialog();
						string withWhat = wwp.Response;
						withWhat = (withWhat.Length <= 4) ? withWhat : withWhat.Substring(0, 4);
						if ((withWhat.ToUpper() == "STAF" || withWhat.ToUpper() == "SLAK") && ob[16].room == 22)
						{
							szActionDescription += "You parried the swing!  In fact, the parry caused your attacker to drop his\nsword onto the floor.  He runs away in fear, leaving the sword behind.\n";
							ob[11].room = 9;
							ob[23].room = cp;
							// show_room is called here directly because this path never goes
							// through do_command.
							show_room();
						}
						else
						{
							szActionDescription += "That didn't work!  You've been chopped to pieces!\n";
							adventure_over();
						}
					}
					else
					{
						szActionDescription += "The swing couldn't miss you -- and it didn't!  You've been chopped to pieces!\n";
						adventure_over();
					}
				}
				else
				{
					int verb = 0;
					NounType noun = NounType.none;
					// do_command runs only when both words are known. A failed parse does not use
					// up a turn, so show_room and the timed effects do not advance.
					if (input_command(szCommand, out verb, out noun))
						do_command(verb, noun);
				}
				textBox1.Text = string.Empty;
				trim_action_text();
				this.InvalidateVisual();
			}
		}

		/// <summary>
		/// Raw words of the last command, kept so that replies such as "GET what?" can echo them.
		/// </summary>
		string verb_str;
		string noun_str;

		/// <summary>
		/// Other code relies on this order beyond szNoun: NORT to DOWN must stay consecutive and in
		/// exit order for verb_go, and verb_take and verb_drop test ranges such as NORT..UP and
		/// GATE..BIRD. last is a count, not a noun.
		/// </summary>
		enum NounType
		{
			none,
			NORT,
			SOUT,
			EAST,
			WEST,
			UP,
			DOWN,
			SKEL,
			MOUN,
			PHOS,
			PILE,
			SULF,
			GATE,
			RIVE,
			WINE,
			ADVE,
			BODY,
			SPID,
			DOOR,
			BOUL,
			ROCK,
			LEPR,
			WARR,
			GOOS,
			BIRD,
			GOLD,
			DUST,
			PLAT,
			COIN,
			PIEC,
			STAF,
			SLAK,
			CROW,
			POT,
			POT_,
			EGG,
			BAG,
			STAT,
			WORM,
			ROD,
			RUBY,
			SWOR,
			CANT,
			BONE,
			RIB,
			LANT,
			MIXT,
			KEY,
			SHOV,
			SIGN,
			STON,
			INVE,
			GAME,
			last
		};

		/// <summary>
		/// Splits the line at its first space into a verb word and a noun word. Each word is
		/// matched against its table by its first four letters, upper-cased. If either word is
		/// unknown, a reply goes into the log and the method returns false. For example, "get
		/// lantern" gives verb index 8 and noun LANT, and "pot of gold" is cut to "POT " and
		/// matches POT_.
		/// </summary>
		bool input_command(string szCommand, out int verb, out NounType noun)
		{
			// Each entry's index is its case number in do_command, so reordering this table means
			// renumbering those cases too.
			string[] szVerb = new string[44]{
				"",
				"N",
				"S",
				"E",
				"W",
				"U",
				"D",
				".",
				"GET",
				"TAKE",
				"PUT",
				"DROP",
				"L",
				"LOOK",
				"EXAM",
				"I",
				"INVE",
				"HELP",
				"QUIT",
				"DIG",
				"FILL",
				"EMPT",
				"LIGH",
				"ON",
				"OFF",
				"OPEN",
				"UNLO",
				"INSE",
				"TURN",
				"TWIS",
				"KILL",
				"PARR",
				"READ",
				"FRIS",
				"TAP",
				"HIT",
				"SCOR",
				"THRO",
				"BREA",
				"GO",
				"MIX",
				"LOAD",
				"SAVE",
				"P"
			};
			string[] szNoun = new string[(int)NounType.last]{
				"",
				"NORT",
				"SOUT",
				"EAST",
				"WEST",
				"UP",
				"DOWN",
				"SKEL",
				"MOUN",
				"PHOS",
				"PILE",
				"SULF",
				"GATE",
				"RIVE",
				"WINE",
				"ADVE",
				"BODY",
				"SPID",
				"DOOR",
				"BOUL",
				"ROCK",
				"LEPR",
				"WARR",
				"GOOS",
				"BIRD",
				"GOLD",
				"DUST",
				"PLAT",
				"COIN",
				"PIEC",
				"STAF",
				"SLAK",
				"CROW",
				"POT",
				"POT ",
				"EGG",
				"BAG",
				"STAT",
				"WORM",
				"ROD",
				"RUBY",
				"SWOR",
				"CANT",
				"BONE",
				"RIB",
				"LANT",
				"MIXT",
				"KEY",
				"SHOV",
				"SIGN",
				"STON",
				"INVE",
				"GAME"
			};
			int i;

			verb = 0;
			noun = NounType.none;
			verb_str = string.Empty;
			noun_str = string.Empty;

			// The command is echoed with the same caption as the on-screen prompt, so the log
			// reads as a transcript.
			szActionDescription += "  ------> What now? " + szCommand + "\n";

			for (i = 0; i < szCommand.Length; i++)
			{
				if (szCommand[i] == ' ')
					break;
			}
			verb_str = szCommand.Substring(0, i);
			// A noun is taken only when the verb word is shorter than 30 characters. Spaces before
			// the noun are skipped, and everything after them, including any further words,
			// becomes noun_str.
			if (i < 30)
			{
				int j = i;
				while (j < szCommand.Length && szCommand[j] == ' ')
					++j;

				if (j < szCommand.Length)
					noun_str = szCommand.Substring(j);
			}

			string szVerb4 = verb_str;
			if (szVerb4.Length > 4)
				szVerb4 = szVerb4.Substring(0, 4);
			szVerb4 = szVerb4.ToUpper();
			// The search starts at 1 so the empty entry 0 never matches; an empty line is
			// therefore reported as an unknown verb.
			i = 1;
			while (i < szVerb.Length && szVerb4 != szVerb[i])
				++i;

			if (i < szVerb.Length)
				verb = i;
			else
			{
				szActionDescription += "I don't know how to \"" + verb_str + "\" something.\n";
				return false;
			}

			// A missing noun is allowed and leaves NounType.none for the verb to reject or ignore.
			if (noun_str != string.Empty)
			{
				string szNoun4 = noun_str;
				if (szNoun4.Length > 4)
					szNoun4 = szNoun4.Substring(0, 4);
				szNoun4 = szNoun4.ToUpper();

				NounType nt = NounType.none;
				// szNoun is indexed by (int)NounType, so the two lists must keep the same order.
				++nt;
				while (nt < NounType.last && szNoun4 != szNoun[(int)nt])
					++nt;
				if (nt < NounType.last)
					noun = nt;
				else
				{
					szActionDescription += "I don't know what \"" + noun_str + "\" is.\n";
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Maps the verb index to a handler, with several synonyms for some handlers: 7–9 take, 10,
		/// 11 and 43 drop, and 12–14 and 32 look. Every dispatched command ends with show_room,
		/// even one whose handler refuses, and that call is what makes it count as a turn.
		/// </summary>
		void do_command(int verb, NounType noun)
		{
			switch (verb)
			{
				case 1:
				case 2:
				case 3:
				case 4:
				case 5:
				case 6:
					// Verbs 1–6 are N, S, E, W, U and D, so verb - 1 is the matching exit index.
					move_dir(verb - 1);
					break;
				case 7:
				case 8:
				case 9:
					verb_take(noun);
					break;
				case 10:
				case 11:
				case 43:
					verb_drop(noun);
					break;
				case 12:
				case 13:
				case 14:
					verb_look(noun);
					break;
				case 15:
				case 16:
					verb_inventory();
					break;
				case 17:
					verb_help();
					break;
				case 18:
					verb_quit();
					break;
				case 19:
					verb_dig(noun);
					break;
				case 20:
					verb_fill(noun);
					break;
				case 21:
					verb_empty(noun);
					break;
				case 22:
				case 23:
					verb_light();
					break;
				case 24:
					verb_off();
					break;
				case 25:
				case 26:
					verb_open(noun);
					break;
				case 27:
					verb_insert(noun);
					break;
				case 28:
				case 29:
					verb_turn(noun);
					break;
				case 30:
					verb_kill(noun);
					break;
				case 31:
					verb_parry();
					break;
				case 32:
					verb_look(noun);
					break;
				case 33:
					verb_frisk(noun);
					break;
				case 34:
				case 35:
					verb_tap(noun);
					break;
				case 36:
					verb_score();
					break;
				case 37:
					verb_throw(noun);
					break;
				case 38:
					verb_break(noun);
					break;
				case 39:
					verb_go(noun);
					break;
				case 40:
					verb_mix();
					break;
				case 41:
					verb_load();
					break;
				case 42:
					verb_save();
					break;
			}
			show_room();
		}

		/// <summary>
		/// Checks in order for a missing exit, the warrior blocking south, and the heavy two-handed
		/// sword being carried. cp changes only when all three checks pass, and the show_room that
		/// follows describes the new room.
		/// </summary>
		void move_dir(int direc)
		{
			if (p[cp].exit[direc] == 0)
			{
				// Walking into a missing exit in a dark room kills the player; the room is lit when
				// the lit lantern (38) is carried or lies here, as in show_room.
				if ((cp > 7) && (ob[38].room != 22) && (ob[38].room != cp))
				{
					szActionDescription += "You fell and broke your neck!  You're dead!\n";
					adventure_over();
				}
				else
					szActionDescription += "There is no way to go that direction.\n";
			}
			else if ((ob[11].room == cp) && (direc == 1))
			{
				// The warrior blocks only the south exit (index 1) of whatever room he is in.
				szActionDescription += "The warrior has that exit blocked.\n";
			}
			else if (ob[39].room == 22)
			{
				// Carrying the two-handed sword (39) stops all movement, so it has to be dropped
				// or used up on the spider first.
				szActionDescription += "You can't move.  Something is weighing you down.\n";
			}
			else
			{
				cp = p[cp].exit[direc];
				szActionDescription += "Ok\n";
			}
		}

		void verb_what()
		{
			szActionDescription += verb_str + " what?\n";
		}

		/// <summary>
		/// Turns a noun into an object index. Where one word can mean several objects, the version
		/// in the given room wins, and otherwise a fixed default is used.
		/// </summary>
		int MapNounToObject(NounType noun, int room)
		{
			switch (noun)
			{
				case NounType.SKEL:
					return 1;
				case NounType.MOUN:
					return 2;
				case NounType.PHOS:
					// PHOS means the loose phosphorus (27) when it is in the given room, and
					// otherwise the mixture (30).
					return (ob[27].room == room) ? 27 : 30;
				case NounType.PILE:
					return 3;
				case NounType.SULF:
					return (ob[28].room == room) ? 28 : 30;
				case NounType.GATE:
					return 4;
				case NounType.RIVE:
					return 5;
				case NounType.WINE:
					return (ob[25].room == room) ? 25 : 5;
				case NounType.ADVE:
				case NounType.BODY:
					return 6;
				case NounType.SPID:
					return 7;
				case NounType.DOOR:
					return (ob[13].room == room) ? 13 : 8;
				case NounType.BOUL:
				case NounType.ROCK:
					return 9;
				case NounType.LEPR:
					return 10;
				case NounType.WARR:
					return 11;
				case NounType.GOOS:
				case NounType.BIRD:
					return 12;
				case NounType.GOLD:
				case NounType.DUST:
					return (ob[20].room == room) ? 20 : 14;
				case NounType.PLAT:
				case NounType.COIN:
				case NounType.PIEC:
					return 15;
				case NounType.STAF:
				case NounType.SLAK:
					return 16;
				case NounType.CROW:
					return 17;
				case NounType.POT:
				case NounType.POT_:
					return 18;
				case NounType.EGG:
					return 19;
				case NounType.BAG:
					// The empty bag is checked first and then the filled bag, with the bag of gold
					// dust as the fallback.
					if (ob[36].room == room)
						return 36;
					if (ob[40].room == room)
						return 40;
					return 20;
				case NounType.STAT:
				case NounType.WORM:
					return 21;
				case NounType.ROD:
				case NounType.RUBY:
					return 22;
				case NounType.SWOR:
					return (ob[39].room == room) ? 39 : 23;
				case NounType.CANT:
					return (ob[24].room == room) ? 24 : 25;
				case NounType.BONE:
				case NounType.RIB:
					return 26;
				case NounType.LANT:
					// The lit lantern wins over the filled one, and the old lantern is the
					// fallback.
					if (ob[38].room == room)
						return 38;
					if (ob[37].room == room)
						return 37;
					return 29;
				case NounType.MIXT:
					return 30;
				case NounType.KEY:
					return (ob[31].room == room) ? 31 : 32;
				case NounType.SHOV:
					return 33;
				case NounType.SIGN:
					return 34;
				case NounType.STON:
					return 35;
				default:
					return 0;
			}
		}

		/// <summary>
		/// Rejects nouns that name nothing takeable, enforces the carry limit, and handles the
		/// special sources before the general case, which moves the mapped object from cp into room
		/// 22.
		/// </summary>
		void verb_take(NounType noun)
		{
			if (noun == NounType.none)
				verb_what();
			else if (noun == NounType.INVE)
				verb_inventory();
			else if (noun >= NounType.NORT && noun <= NounType.UP)
				szActionDescription += "I don't get it.\n";
			else if (noun == NounType.DOWN)
				szActionDescription += "... and boogie!\n";
			else if (noun == NounType.SKEL || noun == NounType.MOUN || noun == NounType.PILE || (noun >= NounType.GATE && noun <= NounType.BIRD) || noun == NounType.GAME)
				szActionDescription += "It's beyond your power to do that.\n";
			else
			{
				int NumberOfHeldObjects = 0;
				for (int i = 1; i < ob.Length; i++)
				{
					if (ob[i].room == 22)
						++NumberOfHeldObjects;
				}
				// The check is for more than six items, so seven can be held, and an eighth is
				// refused.
				if (NumberOfHeldObjects > 6)
					szActionDescription += "You are currently holding too much. Try: TAKE INVENTORY\n";
				else
				{
					// Loose gold dust cannot be picked up by hand; it has to go into the bag with
					// FILL BAG.
					if (noun == NounType.GOLD || noun == NounType.DUST)
						if (ob[14].room == cp)
						{
							szActionDescription += "You can't carry it loose.\n";
							return;
						}
					// Taking phosphorus at the mound gives a new portion only while none exists,
					// loose or mixed, so there is never more than one; sulfur below works the same
					// way.
					if (noun == NounType.PHOS && ob[2].room == cp && ob[27].room == 0 && ob[30].room == 0)
					{
						szActionDescription += "Ok\n";
						ob[27].room = 22;
					}
					else if (noun == NounType.SULF && ob[3].room == cp && ob[28].room == 0 && ob[30].room == 0)
					{
						szActionDescription += "Ok\n";
						ob[28].room = 22;
					}
					else if (noun == NounType.KEY && keyInserted)
					{
						// The inserted key stays in the door until TURN KEY destroys it.
						szActionDescription += "It is in the door, sorry.\n";
						return;
					}
					else
					{
						// The mapping uses cp, so an ambiguous noun picks the version lying here.
						int Target = MapNounToObject(noun, cp);
						if (ob[Target].room != cp)
						{
							szActionDescription += "You don't see it here.\n";
						}
						else if (Target == 18 && ob[10].room == cp)
						{
							// The pot of gold (18) is guarded while the leprechauns (10) share the
							// room; dropping the full canteen in front of them drives them off.
							szActionDescription += "The leprechauns won't let you do that.\n";
						}
						else
						{
							szActionDescription += "Ok\n";
							ob[Target].room = 22;
							// Taking the filled bag sets off the spider only while the spider (7)
							// is still out of play. The player survives only when carrying the
							// two-handed sword, and the sword is used up.
							if (Target == 40 && ob[7].room == 0)
							{
								// bag was holding a two-handed sword plus a venomous spider
								szActionDescription += "A giant spider suddenly leaps from the ceiling, and\n";
								if (ob[39].room == 22)
								{
									szActionDescription += "impaled himself upon your two-handed sword by accident!\n";
									ob[39].room = 0;
									ob[7].room = cp;
								}
								else
								{
									szActionDescription += "thrusts his fangs into you, killing you both by the force of the impact and the\ninjected poison!\n";
									adventure_over();
								}
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Lists every object in room 22 with the same 77-column wrap as show_room, or says
		/// "Nothing at all".
		/// </summary>
		void verb_inventory()
		{
			szActionDescription += "You are currently holding the following:\n";
			bool HoldingSomething = false;
			int column = 0;
			for (int i = 0; i < ob.Length; i++)
			{
				if (ob[i].room == 22)
				{
					HoldingSomething = true;
					if ((ob[i].name.Length + column) > 77)
					{
						szActionDescription += "\n";
						column = 0;
					}
					szActionDescription += ob[i].name + ".  ";
					column += ob[i].name.Length + 3;
				}
			}
			if (HoldingSomething == false)
				szActionDescription += "Nothing at all";
			szActionDescription += "\n";
		}

		/// <summary>
		/// The noun is mapped with room 22, so the carried version of an ambiguous noun is the one
		/// dropped. Two drops solve puzzles: the rib bone where the goose is yields the golden egg
		/// (19), and the full canteen where the leprechauns are leaves the empty canteen and frees
		/// the pot of gold.
		/// </summary>
		void verb_drop(NounType noun)
		{
			if (noun == NounType.none)
				verb_what();
			else if (noun >= NounType.NORT && noun <= NounType.UP)
				szActionDescription += "I don't get it.\n";
			else if (noun == NounType.DOWN)
			{
				// Only the exact verb word PUT gets this reply; DROP and P get the other one.
				if (verb_str.ToUpper() == "PUT")
					szActionDescription += "You're ugly and your mother dresses you funny.\n";
				else
					szActionDescription += "You flatten yourself against the ground, then get back up, embarrassed.\n";
			}
			else
			{
				int Target = MapNounToObject(noun, 22);
				if (ob[Target].room != 22)
				{
					szActionDescription += "You don't have it.\n";
				}
				else
				{
					szActionDescription += "Ok\n";
					ob[Target].room = cp;
					if (Target == 26 && ob[12].room == cp)
					{
						szActionDescription += "The goose eats the bone, lays an egg, and says, \"Goodbye.\"\nHe then takes his leave of you.\n";
						ob[12].room = 0;
						ob[26].room = 0;
						ob[19].room = cp;
					}
					else if (Target == 25 && ob[10].room == cp)
					{
						szActionDescription += "The leprechauns take the canteen, discover the wine inside, drink it,\nand get drunk.  They stagger off somewhere else.\n";
						ob[10].room = 0;
						ob[25].room = 0;
						ob[24].room = cp;
					}
				}
			}
		}

		/// <summary>
		/// Only a few nouns have their own descriptions, and each checks separately whether its
		/// object is here or carried; every other noun gets the default reply.
		/// </summary>
		void verb_look(NounType noun)
		{
			// Looking up in room 9 shows the spider only while the spider is still out of play.
			if (noun == NounType.UP && cp == 9 && ob[7].room == 0)
			{
				szActionDescription += "You see a giant spider.\n";
				return;
			}
			if (noun == NounType.SKEL)
			{
				if (ob[1].room != cp)
					szActionDescription += "You don't see it here.\n";
				else
					szActionDescription += "His ribcage is cracked.\n";
			}
			else if (noun == NounType.ADVE || noun == NounType.BODY)
			{
				if (ob[6].room != cp)
				{
					szActionDescription += "You don't see it here.\n";
					return;
				}
				szActionDescription += "There are two large puncture wounds in his back.\n";
				// The hint appears only while both the filled bag (40) and the full canteen (25)
				// are out of play.
				if (ob[40].room == 0 && ob[25].room == 0)
					szActionDescription += "Try frisking him for items.\n";
			}
			else if (noun == NounType.DOOR)
			{
				if (ob[13].room != cp && ob[8].room != cp)
					szActionDescription += "You don't see it here.\n";
				else
					szActionDescription += "It says: \"Treasure room.  No entry.\"\n";
			}
			else if (noun == NounType.STAF || noun == NounType.SLAK)
			{
				if (ob[16].room != 22 && ob[16].room != cp)
				{
					szActionDescription += "You don't see it here.\n";
					return;
				}
				szActionDescription += "\"Slake\" is a magical staff composed almost entirely of gold save a " + rubyAdjective + "\nruby on its front tip.  Its bottom seems worn from tapping against the ground.\nIt is capable of a \"retibutive strike\" down its middle, which seems divided\nfor this purpose or possibly for another.  Its design has three gold snakes\nwrapped around the entire length of the staff, which is a symbol of weaponry\nand protection.\n";
			}
			else if (noun == NounType.LANT && ob[29].room != 0)
			{
				// Only the unfuelled old lantern (29) has this description; once the lantern is
				// fuelled, LOOK LANTERN falls through to the default reply.
				if (ob[29].room != 22 && ob[29].room != cp)
					szActionDescription += "You don't see it here.\n";
				else
					szActionDescription += "It is self-igniting, but couldn't possibly hold liquid fuel.\n";
			}
			else if (noun == NounType.KEY && ob[31].room != 22)
			{
				// Reached only when the plain key (31) is not carried, so this branch describes
				// the coated key (32).
				if (ob[32].room != 22)
					szActionDescription += "You aren't holding it.\n";
				else
					szActionDescription += "It is coated with a black, stinking, pressure-sensitive powder.\n";
			}
			else if (noun == NounType.SIGN)
			{
				if (cp == 15)
					szActionDescription += "Check the room description.\n";
				else if (ob[34].room != cp && ob[34].room != 22)
					szActionDescription += "You don't see it here.\n";
				else
					szActionDescription += "It says: \"Drop *treasures* here, then score.\"\n";
			}
			else
				szActionDescription += "You see nothing special.\n";
		}

		/// <summary>
		/// Needs either key. Opening the gate destroys it, opens room 8's north exit to room 9, and
		/// swaps the plain key for the coated one, whose coating later blows open the iron door.
		/// </summary>
		void verb_open(NounType noun)
		{
			if (ob[31].room != 22 && ob[32].room != 22)
				szActionDescription += "You don't have a key.\n";
			else if (noun == NounType.none)
				verb_what();
			else if (noun == NounType.GATE)
			{
				if (ob[4].room != cp)
					szActionDescription += "You don't see it here.\n";
				else
				{
					szActionDescription += "The gate disintegrates, leaving a residue on the key.\n";
					ob[4].room = 0;
					p[8].exit[0] = 9;
					ob[31].room = 0;
					ob[32].room = 22;
				}
			}
			else if (noun == NounType.DOOR)
			{
				// The large stone door (13) cannot be opened here; the retributive strike is what
				// removes it.
				if (ob[13].room == cp)
					szActionDescription += "It's beyond your power to do that.\n";
				else if (ob[8].room != cp)
					szActionDescription += "You don't see it here.\n";
				else
					szActionDescription += "It can't be opened by normal means, but it does have a keyhole.  Just go\nthrough the motions.\n";
			}
			else
				szActionDescription += "You can't " + verb_str + " a " + noun_str + ".\n";
		}

		/// <summary>
		/// Needs the shovel carried, and each find happens only while its result is out of play.
		/// Digging with no noun in room 16 reveals the river and the stone and starts the RV
		/// countdown. Digging the mound reveals the sign (34). Digging the sulfur pile reveals the
		/// plain key (31) while no key exists.
		/// </summary>
		void verb_dig(NounType noun)
		{
			if (ob[33].room != 22)
			{
				szActionDescription += "You have nothing to dig with.\n";
				return;
			}
			if ((noun == NounType.none) && (cp == 16) && ob[5].room == 0)
			{
				szActionDescription += "You found something.\n";
				ob[5].room = cp;
				ob[35].room = cp;
				RV = 1;
			}
			else if (((noun == NounType.MOUN) || (noun == NounType.PHOS)) && (ob[34].room == 0))
			{
				if (ob[2].room != cp)
					szActionDescription += "You don't see it here.\n";
				else
				{
					szActionDescription += "Done.\n";
					ob[34].room = cp;
				}
			}
			else if (((noun == NounType.PILE) || (noun == NounType.SULF)) && (ob[31].room == 0) && (ob[32].room == 0))
			{
				if (ob[3].room != cp)
					szActionDescription += "You don't see it here.\n";
				else
				{
					szActionDescription += "Done.\n";
					ob[31].room = cp;
				}
			}
			else
				szActionDescription += "You found nothing.\n";
		}

		/// <summary>
		/// Counts the treasures (objects 14–23) lying at the campsite, room 3. Each is worth 12.5
		/// percent, so 5 stored gives 62.5 and 8 gives 100, which ends the game.
		/// </summary>
		void verb_score()
		{
			int SackCount;

			SackCount = 0;
			for (int i = 14; i <= 23; i++)
			{
				if (ob[i].room == 3)
					++SackCount;
			}

			szActionDescription += "You've stored " + SackCount + " treasures.  That rates: " + (SackCount * 12.5) + " percent.\n";

			if (SackCount == 8)
			{
				szActionDescription += "Contratulations!  You've really done it, this time!\n";
				// adventure_over calls verb_score after setting adventureIsOver, so this guard
				// keeps the two from calling each other again.
				if (!adventureIsOver)
					adventure_over();
			}
		}

		/// <summary>
		/// Needs the phosphorus (27) and the sulfur (28) each carried or here, and neither the
		/// mixture nor the filled lantern yet. Both are used up, and the mixture (30) is left on
		/// the floor of this room, not in hand.
		/// </summary>
		void verb_mix()
		{
			if (((ob[27].room != 22) && (ob[27].room != cp)) || ((ob[28].room != 22) && (ob[28].room != cp)))
			{
				szActionDescription += "You can't do that ... yet!\n";
				return;
			}
			if ((ob[30].room != 0) || (ob[37].room != 0))
			{
				szActionDescription += "That's already been done.\n";
				return;
			}

			szActionDescription += "Ok\n";
			ob[27].room = 0;
			ob[28].room = 0;
			ob[30].room = cp;
		}

		void verb_go(NounType noun)
		{
			switch (noun)
			{
				case NounType.none:
					verb_what();
					break;
				case NounType.NORT:
				case NounType.SOUT:
				case NounType.EAST:
				case NounType.WEST:
				case NounType.UP:
				case NounType.DOWN:
					// NORT is 1, so subtracting it gives the 0–5 exit index that move_dir expects;
					// GO DOWN gives 5.
					move_dir((int)noun - (int)NounType.NORT);
					break;
				default:
					szActionDescription += "You can't go to a " + noun_str + ".\n";
					break;
			}
		}

		/// <summary>
		/// Only the warrior can be attacked, and only while carrying the magic sword (23) that a
		/// successful parry leaves behind. The dialog answer is matched by its first four letters.
		/// </summary>
		void verb_kill(NounType noun)
		{
			if (noun == NounType.none)
				verb_what();
			else if (noun != NounType.WARR)
				szActionDescription += "It's beyond your power to do that.\n";
			else if (ob[11].room != cp)
				szActionDescription += "You don't see it here.\n";
			else
			{
				WithWhatPrompt wwp = new WithWhatPrompt();
				wwp.ShowDialog();
				string withWhat = wwp.Response;
				withWhat = (withWhat.Length <= 4) ? withWhat : withWhat.Substring(0, 4);
				if (withWhat.ToUpper() != "SWOR")
					szActionDescription += "Sorry, but that won't penetrate heavy armor.\n";
				else if (ob[23].room != 22)
					szActionDescription += "You aren't holding it.\n";
				else
				{
					szActionDescription += "You've killed the warrior with his own weapon!\nThe warrior shouted, \"I have failed you, my lord!\", then died.\nHis body promptly disintegrated and its remnants blew away.\n";
					ob[11].room = 0;
				}
			}
		}

		/// <summary>
		/// Starts the 150 ms flash animation, hides the input box, and then settles the blast. If
		/// the staff is carried, the player dies. Otherwise the staff is destroyed and leaves loose
		/// gold dust (14), and a stone door in the same room is removed, which opens room 20's
		/// north exit to room 21.
		/// </summary>
		void RetributiveStrike()
		{
			textBox1.Visibility = System.Windows.Visibility.Hidden;
			explosionStep = 1;

			explosionTimer.Interval = new TimeSpan(0, 0, 0, 0, 150);
			explosionTimer.Start();

			if (ob[16].room == 22)
			{
				szActionDescription += "You're dead!\n";
				adventure_over();
			}
			else
			{

				szActionDescription += "The staff is broken, but that makes little difference as the explosion turned\nit to dust.";
				ob[16].room = 0;
				ob[14].room = cp;
				if (ob[13].room == cp)
				{
					szActionDescription += "  It also disintegrated the door.";
					ob[13].room = 0;
					p[20].exit[0] = 21;
				}
				szActionDescription += "\n";
			}
		}

		/// <summary>
		/// Throwing the carried stone at the staff lying in this room sets off the strike without
		/// killing the player; any other throw, except UP, acts as a drop.
		/// </summary>
		void verb_throw(NounType noun)
		{
			if (noun == NounType.UP)
				szActionDescription += "Barf!\n";
			else if ((noun == NounType.STON) && (ob[35].room == 22) && (ob[16].room == cp))
			{
				ob[35].room = cp;
				RetributiveStrike();
			}
			else
				verb_drop(noun);
		}

		/// <summary>
		/// The body yields the filled bag (40) and the two-handed sword (39) together. The search
		/// needs the sword out of play and the dead spider (7) not in room 9; killing the spider
		/// uses up the sword, so without the spider test the body could be searched again.
		/// </summary>
		void verb_frisk(NounType noun)
		{
			if (noun == NounType.none)
				verb_what();
			else if (noun == NounType.ADVE || noun == NounType.BODY)
			{
				if (ob[6].room != cp)
					szActionDescription += "You don't see it here.\n";
				else if ((ob[39].room == 0) && (ob[7].room != 9))
				{
					szActionDescription += "You found something.\n";
					ob[40].room = cp;
					ob[39].room = cp;
				}
				else
					szActionDescription += "You found nothing special.\n";
			}
			else
				szActionDescription += "You can't " + verb_str + " a " + noun_str + ".\n";
		}

		/// <summary>
		/// Fills one of three containers. The bag takes loose gold dust here, giving the bag of
		/// gold dust (20), or else platinum carried or here, giving the filled bag (40). The
		/// canteen takes wine from the river. The lantern has two paths, chosen by turnsRemaining.
		/// </summary>
		void verb_fill(NounType noun)
		{
			if (noun == NounType.none)
				verb_what();
			else if (noun == NounType.BAG)
			{
				if ((ob[40].room != 0) || (ob[20].room != 0))
					szActionDescription += "That's already been done\n";
				else if (ob[36].room != 22)
					szActionDescription += "You aren't holding it.\n";
				else if (ob[14].room != cp && ob[15].room != 22 && ob[15].room != cp)
					szActionDescription += "You can't do that ... yet!\n";
				else
				{
					szActionDescription += "Ok\n";
					ob[36].room = 0;
					if (ob[14].room == cp)
					{
						ob[20].room = 22;
						ob[14].room = 0;
					}
					else
					{
						ob[40].room = 22;
						ob[15].room = 0;
					}
				}
			}
			else if (noun == NounType.CANT)
			{
				if (ob[25].room != 0)
					szActionDescription += "That's already been done\n";
				else if (ob[24].room != 22)
					szActionDescription += "You aren't holding it.\n";
				else if (ob[5].room != cp)
					szActionDescription += "You can't do that ... yet!\n";
				else
				{
					szActionDescription += "Ok\n";
					ob[24].room = 0;
					ob[25].room = 22;
				}
			}
			else if (noun == NounType.LANT)
			{
				// Zero turns means the lantern is unfuelled or burnt out. It then needs the old
				// lantern (29) and the mixture (30) carried, and it becomes the filled lantern
				// (37) with 100 turns; carrying raw phosphorus instead only gets a warning.
				if (turnsRemaining == 0)
				{
					if (ob[29].room != 22)
						szActionDescription += "You aren't holding it.\n";
					else if (ob[27].room != 22 && ob[30].room != 22)
						szActionDescription += "You can't do that ... yet!\n";
					else if (ob[30].room == 22)
					{
						szActionDescription += "Ok\n";
						ob[30].room = 0;
						ob[29].room = 0;
						ob[37].room = 22;
						turnsRemaining = 100;
					}
					else
						szActionDescription += "Phosphorus would explode.\n";
				}
				else if (ob[38].room != cp && ob[38].room != 22 && ob[37].room != cp && ob[37].room != 22)
					szActionDescription += "You don't see it here.\n";
				else if (ob[30].room != 22)
					szActionDescription += "You can't do that ... yet!\n";
				else
				{
					// Otherwise the mixture tops up a filled or lit lantern, carried or here, to
					// 100 turns no matter how much was left.
					szActionDescription += "Ok, it's refilled.\n";
					ob[30].room = 0;
					turnsRemaining = 100;
				}
			}
			else
				szActionDescription += "It's beyond your power to do that.\n";
		}

		/// <summary>
		/// Emptying the filled bag drops platinum pieces (15) here, and emptying the bag of gold
		/// dust drops loose gold dust (14); either way the empty bag (36) ends up in hand.
		/// </summary>
		void verb_empty(NounType noun)
		{
			if (noun == NounType.none)
				verb_what();
			else if (noun != NounType.BAG)
				szActionDescription += "It's beyond your power to do that.\n";
			else if (ob[36].room == 22)
				szActionDescription += "That's already been done\n";
			else if (ob[40].room == 22)
			{
				szActionDescription += "Ok\n";
				ob[40].room = 0;
				ob[36].room = 22;
				ob[15].room = cp;
			}
			else if (ob[20].room != 22)
				szActionDescription += "You aren't holding it.\n";
			else
			{
				szActionDescription += "Ok\n";
				ob[20].room = 0;
				ob[36].room = 22;
				ob[14].room = cp;
			}
		}

		/// <summary>
		/// Lighting swaps the filled lantern (37) for the lit one (38) in hand, which starts the
		/// countdown in show_room. verb_off swaps them back and keeps turnsRemaining, so fuel burns
		/// only while the lantern is lit.
		/// </summary>
		void verb_light()
		{
			if (ob[29].room == 22)
				szActionDescription += "Your lantern has no fuel.\n";
			else if (ob[38].room == 22)
				szActionDescription += "Your lantern is already lit.\n";
			else if (ob[37].room != 22)
				szActionDescription += "You have nothing to light.\n";
			else
			{
				szActionDescription += "Your lantern is now lit.\n";
				ob[37].room = 0;
				ob[38].room = 22;
			}
		}

		void verb_off()
		{
			if (ob[38].room != 22)
				szActionDescription += "You have nothing to turn off.\n";
			else
			{
				szActionDescription += "Your lantern is now off.\n";
				ob[38].room = 0;
				ob[37].room = 22;
			}
		}

		/// <summary>
		/// With either key carried, at the gate it points the player to OPEN, and at the iron door
		/// (8) it leaves the coated key (32) in this room and sets keyInserted, ready for TURN KEY.
		/// </summary>
		void verb_insert(NounType noun)
		{
			if (noun == NounType.none)
				verb_what();
			else if (noun != NounType.KEY)
				szActionDescription += "It's beyond your power to do that.\n";
			else if (ob[31].room != 22 && ob[32].room != 22)
				szActionDescription += "You aren't holding it.\n";
			else if (ob[4].room == cp)
				szActionDescription += "Try: OPEN <object>\n";
			else if (ob[8].room != cp)
				szActionDescription += "There's no place to put it!\n";
			else
			{
				szActionDescription += "Ok\n";
				ob[32].room = cp;
				keyInserted = true;
			}
		}

		/// <summary>
		/// TURN KEY needs the inserted key still here; it removes the door and the key and opens
		/// room 10's south exit to the treasury, room 12. TURN STAFF switches the ruby between
		/// glowing and plain until TAP deforms it for good.
		/// </summary>
		void verb_turn(NounType noun)
		{
			if (noun == NounType.none)
				verb_what();
			else if (noun == NounType.KEY)
			{
				if (!keyInserted)
					szActionDescription += "You can't do that ... yet!\n";
				else if (ob[32].room != cp)
					szActionDescription += "You don't see it here.\n";
				else
				{
					szActionDescription += "*** B O O M ! ***\nYou are thrown back by a gunpowder explosion, obviously from the highly\nconcentrated coating on the key.  The explosion destroyed the door and the key,\nleaving a passage to the south.\n";
					keyInserted = false;
					ob[32].room = 0;
					ob[8].room = 0;
					p[10].exit[1] = 12;
				}
			}
			else if (noun == NounType.STAF || noun == NounType.SLAK)
			{
				if (ob[16].room != 22)
					szActionDescription += "You aren't holding it.\n";
				else
				{
					szActionDescription += "Ok\n";
					if (rubyAdjective == "deformed")
						szActionDescription += "Nothing happens.\n";
					else if (rubyAdjective == "glowing")
					{
						szActionDescription += "The ruby ceases its glow.\n";
						rubyAdjective = String.Empty;
					}
					else
					{
						szActionDescription += "The ruby begins to dimly shine red.\n";
						rubyAdjective = "glowing";
					}
				}
			}
			else
				szActionDescription += "You can't " + verb_str + " a " + noun_str + ".\n";
		}

		void verb_help()
		{
			szActionDescription += "I know the verbs PARRY and FILL.\n";
		}

		void verb_parry()
		{
			szActionDescription += "Not yet.  You'll need that verb later.\n";
		}

		/// <summary>
		/// The rib bone breaks off the skeleton only once and goes straight into hand. The staff
		/// can be broken only while it is carried, so the strike that follows always kills the
		/// player.
		/// </summary>
		void verb_break(NounType noun)
		{
			if (noun == NounType.none)
				verb_what();
			else if (noun == NounType.BONE || noun == NounType.RIB)
			{
				if (ob[1].room != cp)
					szActionDescription += "There's no " + noun_str + " here to " + verb_str + ".\n";
				else
				{
					if (ob[26].room != 0)
						szActionDescription += "That's already been done\n";
					else
					{
						szActionDescription += "A piece broke off in your hand.\n";
						ob[26].room = 22;
					}
				}
			}
			else if (noun == NounType.STAF || noun == NounType.SLAK)
			{
				if (ob[16].room != 22)
					szActionDescription += "You aren't holding it.\n";
				else
					RetributiveStrike();
			}
			else
				szActionDescription += "It's beyond your power to do that.\n";
		}

		/// <summary>
		/// Writes one value per line: the rooms of all 41 objects, then the four exits that puzzles
		/// change (gate, iron door, boulder, stone door), then cp, RV, the two flags,
		/// turnsRemaining and rubyAdjective. verb_load reads them back in exactly this order, so
		/// the two methods must change together.
		/// </summary>
		internal void verb_save()
		{
			SaveFileDialog sfd = new SaveFileDialog();
			sfd.DefaultExt = ".sav";
			sfd.Filter = "Save files (.sav)|*.sav";
			Nullable<bool> result = sfd.ShowDialog();
			if ((result.HasValue) && (result == true))
			{
				string szFileName = sfd.FileName;
				System.IO.StreamWriter SaveFile;
				try
				{
					SaveFile = new System.IO.StreamWriter(szFileName);
				}
				catch (Exception e)
				{
					szActionDescription += "Error creating file \"" + szFileName + "\":\n" + e.Message + "\n";
					return;
				}
				for (int i = 0; i < ob.Length; i++)
					SaveFile.WriteLine(ob[i].room);
				SaveFile.WriteLine(p[8].exit[0]);
				SaveFile.WriteLine(p[10].exit[1]);
				SaveFile.WriteLine(p[13].exit[0]);
				SaveFile.WriteLine(p[20].exit[0]);
				SaveFile.WriteLine(cp);
				SaveFile.WriteLine(RV);
				SaveFile.WriteLine(keyInserted);
				SaveFile.WriteLine(warriorTakingASwing);
				SaveFile.WriteLine(turnsRemaining);
				SaveFile.WriteLine(rubyAdjective);
				SaveFile.Flush();
				SaveFile.Close();
			}
		}

		/// <summary>
		/// After a successful load while the input box is hidden, as after the end of an adventure,
		/// it shows the box again, clears adventureIsOver and re-enables the save menu item. It
		/// then redescribes the room whether or not a game was loaded.
		/// </summary>
		internal void LoadGame()
		{
			if (verb_load() && (textBox1.Visibility != System.Windows.Visibility.Visible))
			{
				textBox1.Visibility = System.Windows.Visibility.Visible;
				textBox1.Focus();
				adventureIsOver = false;
				if (owner != null)
					owner.EnableSaveGameMenuItem(true);
			}
			show_room();
			this.InvalidateVisual();
		}

		/// <summary>
		/// Returns true only when the whole file was read. A cancelled dialog or a file that cannot
		/// be opened changes nothing. A read or parse error partway through keeps the values read
		/// so far and ends the adventure.
		/// </summary>
		bool verb_load()
		{
			OpenFileDialog ofd = new OpenFileDialog();
			ofd.DefaultExt = ".sav";
			ofd.Filter = "Save files (.sav)|*.sav";
			Nullable<bool> result = ofd.ShowDialog();
			string szFileName;
			if ((result.HasValue) && (result == true))
				szFileName = ofd.FileName;
			else return false;

			System.IO.StreamReader LoadFile;
			try
			{
				LoadFile = new System.IO.StreamReader(szFileName);
			}
			catch (Exception e)
			{
				szActionDescription += "Could not open \"" + szFileName + "\":\n" + e.Message + "\n";
				return false;
			}
			string s;
			try
			{
				for (int i = 0; i < ob.Length; i++)
				{
					s = LoadFile.ReadLine();
					ob[i].room = Int32.Parse(s);
				}
				s = LoadFile.ReadLine();
				p[8].exit[0] = Int32.Parse(s);
				s = LoadFile.ReadLine();
				p[10].exit[1] = Int32.Parse(s);
				s = LoadFile.ReadLine();
				p[13].exit[0] = Int32.Parse(s);
				s = LoadFile.ReadLine();
				p[20].exit[0] = Int32.Parse(s);
				s = LoadFile.ReadLine();
				cp = Int32.Parse(s);
				s = LoadFile.ReadLine();
				RV = Int32.Parse(s);
				s = LoadFile.ReadLine();
				keyInserted = Boolean.Parse(s);
				s = LoadFile.ReadLine();
				warriorTakingASwing = Boolean.Parse(s);
				s = LoadFile.ReadLine();
				turnsRemaining = Int32.Parse(s);
				// The last line is taken as plain text, not parsed, so an empty adjective comes
				// back as an empty string.
				rubyAdjective = LoadFile.ReadLine();
				LoadFile.Close();
				return true;
			}
			catch (Exception e)
			{
				szActionDescription += "Error reading \"" + szFileName + "\":\n" + e.Message + "\n";
				LoadFile.Close();
				adventure_over();
			}
			return false;
		}

		/// <summary>
		/// With the staff carried and the ruby glowing, tapping it against the floor or the ground
		/// fires the beam, which deforms the ruby for good. A boulder in this room is destroyed as
		/// well, opening room 13's north exit to room 14, which is the way out of the pit.
		/// </summary>
		void verb_tap(NounType noun)
		{
			if (noun == NounType.none)
				verb_what();
			else if (noun != NounType.STAF && noun != NounType.SLAK)
				szActionDescription += "Nothing happens.\n";
			else if (ob[16].room != 22)
				szActionDescription += "You aren't holding it.\n";
			else
			{
				WithWhatPrompt wwp = new WithWhatPrompt();
				wwp.PromptText = "Against the what?";
				wwp.ShowDialog();
				string withWhat = wwp.Response;
				withWhat = (withWhat.Length <= 4) ? withWhat : withWhat.Substring(0, 4);
				if ((withWhat.ToUpper() != "FLOO" && withWhat.ToUpper() != "GROU") || rubyAdjective != "glowing")
					szActionDescription += "Nothing happens.\n";
				else
				{
					szActionDescription += "A thin, bright beam of coherent red light emits from the ruby, deforming the\nruby";
					if (ob[9].room == cp)
					{
						szActionDescription += " and destroying the boulder";
						ob[9].room = 0;
						p[13].exit[0] = 14;
					}
					szActionDescription += ".\n";
					rubyAdjective = "deformed";
				}
			}
		}

		void verb_quit()
		{
			szActionDescription += "Coward!\n";
			adventure_over();
		}

		/// <summary>
		/// Read by the strike timer and by verb_score; LoadGame resets it when it brings the input
		/// box back.
		/// </summary>
		bool adventureIsOver = false;
		/// <summary>
		/// Ends play: marks the game over, appends the score, hides the input box so no more
		/// commands arrive, and disables saving through owner. A later LoadGame can undo this.
		/// </summary>
		void adventure_over()
		{
			adventureIsOver = true;
			verb_score();
			textBox1.Visibility = Visibility.Hidden;
			if (owner != null)
				owner.EnableSaveGameMenuItem(false);
			szActionDescription += "\n\nThe adventure has ended.\n\n";
		}
	}
}
