/*
 * Maps harvest data import onto a plug-in interface and turns crop names into integer crop IDs.
 * The Context setter chooses a grain or cotton import object. LoadDeviceProperties, ValidateFolder
 * and ReadFiles then hand their work to that object, and ShowAdvanced edits that object's
 * Parameters in a dialog. The constructor sets Context, so an import object exists before any
 * method is called. gsCrops fills a list of gsCrop entries, each with a name, a tag and a lookup
 * key. TextToLegacyID searches that list by key, trying several forms of the input text.
 */
using System;
using System.Collections;
using System.Reflection;
using System.Xml.Serialization;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using TorraNor.COM.FODM;

namespace TorraNor.FODDs.eicSub2404
{
	// ****************************************************************************
	// Provides the User Interface between TorraNor and John Deere
	//
	// This FODD reads data from the directory assumed to contain the legacy John
	// Deere data.  At this time only Yield can be read.
	// ****************************************************************************

	[ProgId("eicSub2404.eicYield"), Guid("1996B1C9-E832-4e20-9A11-3D1885F52740"),
	  ClassInterface(ClassInterfaceType.AutoDispatch), Serializable]
	public class eicYield : IfoFODD, _eicYield
	{
		// *******
		// Members
		// *******
		private IRCDHarvestImport _import = null;
		/// <summary>
		/// Name returns this value. The capability flags below have no setters, so what the object
		/// reports about itself never changes.
		/// </summary>
		private string _name = "GS2 Yield";
		private string _version = "2.0";
		private string _language = "EN";
		private string _context = "Grain";
		private string _syncName = "GS2";
		private bool _multiSelect = true;
		private bool _canAdvanced = true;
		private bool _canSummarize = false;
		private bool _canSelectProducts = false;
		private bool _canSetSensors = false;

		// ***************************************
		// Default Constructor for Harvest Context
		// ***************************************
		public eicYield()
		{
			// Goes through the property, not the field, so the setter creates _import; without
			// this, the delegating methods would dereference null.
			Context = "Grain"; // Default setting
		}
		// ************
		// Public Names
		// ************
		public string Name
		{
			get { return _name; }
		}
		public string Version
		{
			get
			{
				// The reported version comes from the executing assembly's metadata, as
				// major.minor.build.revision, not from _version.
				Assembly curAsm = Assembly.GetExecutingAssembly();
				AssemblyName aName = curAsm.GetName();
				Version ver = aName.Version;
				return ver.ToString();
			}
		}
		public string Language
		{
			get { return _language; }
			set { _language = value; }
		}
		public bool MultiSelect
		{
			get { return _multiSelect; }
		}
		public bool CanSelectProducts
		{
			get { return _canSelectProducts; }
		}
		public bool CanSetSensors
		{
			get { return _canSetSensors; }
		}
		public bool CanAdvanced
		{
			get { return _canAdvanced; }
		}
		public bool CanSummarize
		{
			get { return _canSummarize; }
		}
		public string Context
		{
			get { return _context; }
			set
			{
				// Each assignment builds a new import object, so anything held by the previous one
				// is no longer reachable from here.
				_context = value;

				// "Grain" in any letter case, or an empty string, selects the grain import; any
				// other value, such as "Cotton", selects cotton. A null value throws on the Equals
				// call.
				if (_context.Equals("Grain", StringComparison.OrdinalIgnoreCase) || _context.Length == 0)
					_import = new RCDGrainImport();
				else
					_import = new RCDCottonImport();
			}
		}
		public string SyncName
		{
			get { return _syncName; }
		}

		// *******
		// Methods
		// *******
		public bool LoadDeviceProperties(IfoDeviceLoader loader)
		{
			// Every data operation is passed to whichever import the last Context assignment
			// created.
			return _import.LoadDeviceProperties(loader);
		}

		public bool ValidateFolder(IfoDeviceLoader loader, string folder, IfoCallBack callback)
		{
			return _import.ValidateFolder(loader, folder, callback);
		}

		public bool ReadFiles(IfoSummaryLoader loader, IfoFiles files, IfoCallBack callback)
		{
			return _import.ReadFiles(loader, files, callback);
		}

		public bool ShowAdvanced()
		{
			// The form receives the import's own Parameters object, so what it edits is what
			// SaveParameters later stores.
			frmGrainHarvestParameters form = new frmGrainHarvestParameters(_import.Parameters);
			form.TopMost = true;
			DialogResult result = form.ShowDialog();
			// Strange! According to the help file it should display, but non-modal dialogs don't close.
			// There is apparently a bug with this in VS/2008.
			// 
			// Microsoft Knowledge Base article 948913 - "A non-modal dialog box temporarily loses its capability to 
			// repaint itself when it is clicked in Visual Studio 2005 or in Visual Studio 2008"
			// http://support.microsoft.com/kb/948913
			// 
			// Workaround: hide and refresh the form before disposing it
			//
			form.Visible = false;
			// The dialog result was read before disposal, so hiding, refreshing and disposing the
			// form cannot change the outcome.
			form.Refresh();
			form.Dispose();

			// Only OK saves and returns true; Cancel or closing the window returns false and saves
			// nothing.
			if (result == DialogResult.OK)
			{
				_import.SaveParameters();
				return true;
			}
			else
				return false;
		}

		public bool ShowSummary()
		{
			// Always false, which matches _canSummarize.
			return false;
		}

	}// End Class

	// *************************************************
	// Legacy Crop IDs from John Deere
	//   We need these to keep the field lines colored
	// *************************************************
	public class gsCrops
	{
		/// <summary>
		/// Holds gsCrop objects in the order added; FindCrop returns the first match, so this order
		/// decides ties.
		/// </summary>
		private ArrayList _crops = new ArrayList();

		public gsCrops()
		{
			// Tags are not contiguous: 53 and 169 to 174 are absent and 175 is last. Tag 0 is also
			// what TextToLegacyID returns when nothing matches.
			AddCrop(0, "None");
			AddCrop(1, "Alfalfa");
			AddCrop(2, "Barley");
			AddCrop(3, "Edible Beans");
			AddCrop(4, "Navy Beans");
			AddCrop(5, "Canola");
			AddCrop(6, "Corn (Wet)");
			AddCrop(7, "Flax");
			AddCrop(8, "Grass Seeds");
			AddCrop(9, "Lentils");
			AddCrop(10, "Millet");
			AddCrop(11, "Mustard");
			AddCrop(12, "Oats");
			AddCrop(13, "Peas(Black-Eyed)");
			AddCrop(14, "Peas (Field)");
			AddCrop(15, "Popcorn (Yellow)");
			AddCrop(16, "Popcorn (White)");
			AddCrop(17, "Rape Seed");
			AddCrop(18, "Rice (Long)");
			AddCrop(19, "Rice (Medium)");
			AddCrop(20, "Rye");
			AddCrop(21, "Safflower");
			AddCrop(22, "Sorghum");
			AddCrop(23, "Soybeans");
			AddCrop(24, "Sunflower (Oil)");
			AddCrop(25, "Sunflower(Stripe)");
			AddCrop(26, "Wheat (Durum)");
			AddCrop(27, "Wheat(Hrd Rd Spr)");
			AddCrop(28, "Wheat(Hrd Rd Wtr)");
			AddCrop(29, "Wheat(Sft Rd Wtr)");
			AddCrop(30, "Wheat (White)");
			AddCrop(31, "Chickpeas");
			AddCrop(32, "Lupins");
			AddCrop(33, "Barley (Euro Spr)");
			AddCrop(34, "Barley (Euro Wtr)");
			AddCrop(35, "Barley (Euro 6)");
			AddCrop(36, "Corn (Euro)");
			AddCrop(37, "Oats (Euro)");
			AddCrop(38, "Peas (Euro)");
			AddCrop(39, "Popcorn (Euro)");
			AddCrop(40, "Rape Seed (E Ind)");
			AddCrop(41, "Rye (Euro)");
			AddCrop(42, "Sunflower (E Ind)");
			AddCrop(43, "Sunflower (E Oil)");
			AddCrop(44, "Triticale (Euro)");
			AddCrop(45, "Wheat (Euro Feed)");
			AddCrop(46, "Wheat (Euro Wtr)");
			AddCrop(47, "Rape Seed (E Oil)");
			AddCrop(48, "Cotton");
			AddCrop(49, "Asparagus");
			AddCrop(50, "Balm");
			AddCrop(51, "Beets");
			AddCrop(52, "Belgian endive");
			AddCrop(54, "Broccoli");
			AddCrop(55, "Brussels Sprouts");
			AddCrop(56, "Buckwheat");
			AddCrop(57, "Cabbage-lettuce");
			AddCrop(58, "Caraway seed");
			AddCrop(59, "Carrots");
			AddCrop(60, "Castor beans");
			AddCrop(61, "Cauliflower");
			AddCrop(62, "Celery");
			AddCrop(63, "Chervil");
			AddCrop(64, "Chicory");
			AddCrop(65, "Chinese cabbage");
			AddCrop(66, "Clover");
			AddCrop(67, "Corn silage");
			AddCrop(68, "Corn cob mix");
			AddCrop(69, "Corn salad");
			AddCrop(70, "Crambe");
			AddCrop(71, "Cucumber");
			AddCrop(72, "Digitalis lanate");
			AddCrop(73, "Dill");
			AddCrop(74, "Elephant-grass");
			AddCrop(75, "Endives");
			AddCrop(76, "English rye grass");
			AddCrop(77, "Evening primrose");
			AddCrop(78, "Field meadow-grass");
			AddCrop(79, "Fodderbeet");
			AddCrop(80, "French beans");
			AddCrop(81, "Gherkin");
			AddCrop(82, "Ginseng");
			AddCrop(83, "Grain maize");
			AddCrop(84, "Grass forage");
			AddCrop(85, "Grassland");
			AddCrop(86, "Green cabbage");
			AddCrop(87, "Green peas");
			AddCrop(88, "Hard fescue grass");
			AddCrop(89, "Haricot beans");
			AddCrop(90, "Headed cabbage");
			AddCrop(91, "Hemp");
			AddCrop(92, "Hops");
			AddCrop(93, "Hypericum");
			AddCrop(94, "Iceberg salad");
			AddCrop(95, "Italian rye-grass");
			AddCrop(96, "Jerusalem artichoke");
			AddCrop(97, "Kale");
			AddCrop(98, "Leek");
			AddCrop(99, "Lettuce");
			AddCrop(100, "Lucerne");
			AddCrop(101, "Lupine");
			AddCrop(102, "Marowfat peas");
			AddCrop(103, "Melon");
			AddCrop(104, "Mushrooms");
			AddCrop(105, "Oignons");
			AddCrop(106, "Oregano");
			AddCrop(107, "Parsley");
			AddCrop(108, "Peanuts");
			AddCrop(109, "Picklers");
			AddCrop(110, "Poppy seed");
			AddCrop(111, "Potatoes sweet");
			AddCrop(112, "Potatoes for chips");
			AddCrop(113, "Potatoes for retail");
			AddCrop(114, "Potatoes for starch");
			AddCrop(115, "Pumpkins");
			AddCrop(116, "Raddicchio");
			AddCrop(117, "Raddice");
			AddCrop(118, "Red beet");
			AddCrop(119, "Red cabbage");
			AddCrop(120, "Red fescue grass");
			AddCrop(121, "Red kidney beans");
			AddCrop(122, "Rettich");
			AddCrop(123, "Rhubarb");
			AddCrop(124, "Salad");
			AddCrop(125, "Savoy cabbage");
			AddCrop(126, "Scorzonera");
			AddCrop(127, "Seed potatoes");
			AddCrop(128, "Sesame");
			AddCrop(129, "Shallots");
			AddCrop(130, "Silver Onions");
			AddCrop(131, "Spear grass");
			AddCrop(132, "Spinach");
			AddCrop(133, "Strawberries");
			AddCrop(134, "Stubbel tuber");
			AddCrop(135, "Sugarbeet");
			AddCrop(136, "Sugar cane");
			AddCrop(137, "Sugar corn");
			AddCrop(138, "Tankard turnip");
			AddCrop(139, "Tick beans");
			AddCrop(140, "Tobacco");
			AddCrop(141, "Tomatoes");
			AddCrop(142, "Tuber fennel");
			AddCrop(143, "Turnip cabbage");
			AddCrop(144, "Turnip-rooted celery");
			AddCrop(145, "Vetch");
			AddCrop(146, "White beans");
			AddCrop(147, "White cabbage");
			AddCrop(148, "Wood carrot");
			AddCrop(149, "Set aside");
			AddCrop(150, "No Crop present");
			AddCrop(151, "Hyracinth");
			AddCrop(152, "Tulip");
			AddCrop(153, "Narcissus");
			AddCrop(154, "Gladiolus");
			AddCrop(155, "Crocus");
			AddCrop(156, "Lily");
			AddCrop(157, "Iris");
			AddCrop(158, "Dahlia");
			AddCrop(159, "Apples");
			AddCrop(160, "Pears");
			AddCrop(161, "Peaches");
			AddCrop(162, "Apricots");
			AddCrop(163, "Melons tree");
			AddCrop(164, "Oranges");
			AddCrop(165, "Lemons");
			AddCrop(166, "Almonds");
			AddCrop(167, "Vines");
			AddCrop(168, "Olives");
			AddCrop(175, "Sweet Corn");
		}

		public int TextToLegacyID(string text)
		{
			gsCrop crop = null;
			// Lowercasing is harmless because every comparison below ignores case; a null argument
			// throws here.
			text = text.ToLower();

			// Accepts the singular form, so it matches the "Soybeans" entry, tag 23.
			if (text.Equals("soybean"))	// My sloppy DBF must tolerate an extra "S"
				text = "soybeans";

			// The first try is an exact key match. "Corn (Euro)" matches directly, because its key
			// kept the full name when "Corn" was already taken.
			crop = FindCrop(text);
			if (crop == null)
			{
				// The second try strips the parenthesized part. "Corn (Wet)" becomes "corn", which
				// matches tag 6; "rice (short)" becomes "rice", which matches "Rice (Long)", tag
				// 18.
				text = NameToKey(text);
				crop = FindCrop(text);
			}
			if (crop == null)
			{
				// The third try drops a leading "grain ". "grain sorghum" becomes "sorghum", tag
				// 22. The text here may already have been cut by NameToKey.
				if (text.StartsWith("grain ", StringComparison.OrdinalIgnoreCase))
				{
					text = text.Substring(6);
					crop = FindCrop(text);
				}
			}
			// A failed lookup returns 0, the same tag as "None".
			if (crop != null)
				return crop.Tag;
			else
				return 0;
		}

		/// <summary>
		/// Linear, case-insensitive ordinal scan; returns null when no key matches.
		/// </summary>
		private gsCrop FindCrop(string key)
		{
			foreach (gsCrop crop in _crops)
				if (crop.Key.Equals(key, StringComparison.OrdinalIgnoreCase))
					return crop;
			return null;
		}
		private void AddCrop(int tag, string name)
		{
			gsCrop crop = new gsCrop(name, tag);
			foreach (gsCrop crop2 in _crops)
			{
				// This duplicate check is case-sensitive, unlike FindCrop, so keys that differ
				// only in case are both kept short.
				if (crop2.Key.Equals(crop.Key))
				{
					// The first entry keeps the short key and later ones fall back to their full
					// name. "Sunflower (Oil)", tag 24, keeps "Sunflower", so "Sunflower(Stripe)"
					// gets the key "Sunflower(Stripe)".
					crop.Key = crop.Name;
					break;
				}
			}
			_crops.Add(crop);
		}
		private string NameToKey(string name)
		{
			string key = name;
			// Keeps the text before the first '(' and trims it. Names without '(' are returned
			// unchanged, including any surrounding spaces.
			int index = key.IndexOf('(');
			if (index >= 0)
			{
				key = key.Substring(0, index);
				key = key.Trim();
			}
			return key;
		}
	}
	/// <summary>
	/// One crop entry. Name and Tag are fixed at construction; Key starts from the name and can be
	/// replaced by gsCrops.
	/// </summary>
	public class gsCrop
	{
		private string _key;
		private string _name;
		private int _tag;

		public gsCrop(string name, int tag)
		{
			_name = name;
			_tag = tag;
			// Computed once from the name, so "Barley (Euro Spr)" starts with the key "Barley"
			// until AddCrop finds it already taken.
			_key = NameToKey(name);
		}

		public string Key
		{
			get { return _key; }
			set { _key = value; }
		}
		public string Name
		{
			get { return _name; }
		}
		public int Tag
		{
			get { return _tag; }
		}
		private string NameToKey(string name)
		{
			string key = name;
			int index = key.IndexOf('(');
			if (index >= 0)
			{
				key = key.Substring(0, index);
				key = key.Trim();
			}
			return key;
		}
	}
} // End Namespace
