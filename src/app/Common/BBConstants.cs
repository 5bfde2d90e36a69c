using UnityEngine;

//
// Constants for the BB framework
//
public class BBConstants {
	public enum BBDICE_COLOR { BBDICE_COLOR_ORANGE = 0, BBDICE_COLOR_GREEN = 1, BBDICE_COLOR_BLUE = 2, BBDICE_COLOR_RED = 3, BBDICE_COLOR_BLACK = 4};
	
	public const string BBSAVEGAMES_PREFIX = "savegames"; //!< Prefix for saving games
	public const string BBACHIEVEMENTS_ALLITEMS = "allItems"; //!< Key value for awarded achievements in the app42 storage service
	public const string BBACHIEVEMENTS_ALLITEMS_WITHCOUNTS = "allItemsWithCounts"; //!< Key value for awarded achievements in the app42 storage service
	public const string BBFILENAME_BOOKMARKS = "bookmarks"; //!< File name for bookmarks
	public const string BBFILENAME_SAVEGAMES = "savegameNames"; //!< File name of bpook's savegames
	public const string BB_AUTOSAVE_BOOKMARK_NAME_ENGINE2 = "BBAutosaveBookmarkNameKey"; //!< Default key for auto saving bookmarks
	public const string BB_AUTOSAVE_STREAM = "GamebookEventStream"; //!< COmpletely undocumented and only for debugging in the simulator
  public const string BBGAMLKEY_GAMEID = "gameID";
  public const string BBGAMLKEY_GAME_ID = "gameID"; //!< Key for the ID of an item or similar
  public const string BBGAMLKEY_GAMECENTERID = "gameCenterID"; //!< Key for the game center ID
  public const string BBGAMLKEY_TYPE = "type"; //!< Key for the type of an item or similar
  public const string BBGAMLKEY_VALUE = "value"; //!< Key for the value of an item or similar
  public const string BBGAMLKEY_NAME = "name"; //!< Key for the name of an item or similar
  public const string BBGAMLKEY_BONUS_ID = "bonusID";
  public const string BBGAMLKEY_MIN_STAT_ID = "minStatID";
  public const string BBGAMLKEY_MIN_STAT_VALUE = "minStatValue";
  public const string BBGAMLKEY_STAT_ID = "statID";
  public const string BBGAMLKEY_BONUS_VALUE = "bonusValue";
  public const string BBGAMLKEY_STAT_VALUE = "statValue";
  public const string BBGAMLKEY_DAMAGE_VALUE = "damageValue";
  public const string BBGAMLKEY_ATTACK_VALUE = "attackValue";
  public const string BBGAMLKEY_DEFEND_VALUE = "defendValue";
  public const string BBGAMLKEY_LIFE_VALUE = "lifeValue";
  public const string BBGAMLKEY_FILE = "file"; //!< Key for the file of an item or similar
  public const string BBGAMLKEY_THUMBNAIL = "thumbnail"; //!< Key for the image of an item or similar
  public const string BBGAMLKEY_REQUIRED_ITEMS = "required"; //!< Key for the required items of an item or section
  public const string BBGAMLKEY_TWEET = "tweet"; //!< Key for the tweet of an item or section, only relevant for achievements
  public const string BBGAMLKEY_VERSION = "version"; //!< Key for the version
  public const string BBGAMLKEY_ENEMYID = "enemyID"; //!< Key for the enemyID
  public const string BBGAMLKEY_PROXIES = "proxies"; //!< Key for the proxies a user has currently
  public const string BBGAMLKEY_COMMENT = "comment";
  public const string BBGAMLKEY_PRE_LINK_TEXT = "pre"; //!< Key for the text that precedes a link, only relevant for bookmarks
  public const string BBGAMLKEY_LINK_TEXT = "link"; //!< Key for the text for a link, only relevant for bookmarks
  public const string BBGAMLKEY_LINK_CONDITIONS = "conditions"; //!< Key for the conditions of a button, only relevant for bookmarks
  public const string BBGAMLKEY_DIFFICULTY_LINK = "difficultyCheck";//!< Key for the difficulty value in link
  public const string BBGAMLKEY_SECTION_ID = "sectionID"; //!< Key for the ID of a section
  public const string BBGAMLKEY_ITEM_ID = "itemID"; //!< Key for the ID of an item or similar
  public const string BBGAMLKEY_SECTION = "section"; //!< Key for the tag to set when a certain item (stat, misc, etc) is picked up
  public const string BBGAMLKEY_PICKUP = "pickup"; //!< Key for the tag to set when a certain item (stat, misc, etc) is picked up
  public const string BBGAMLKEY_DROP = "drop"; //!< Key for the tag to set when a certain item (stat, misc, etc) is dropped
  public const string BBGAMLKEY_STASH = "stash"; //!< Key for the pickup of stashable items (see also BBGAMLKEY_UNSTASH)
  public const string BBGAMLKEY_MODROLL_LINK = "modRoll";
  public const string BBGAMLKEY_PLUS = "plus";
  public const string BBGAMLKEY_MINUS = "minus";
  public const string BBGAMLKEY_MOD_ID = "modID";
  public const string BBGAMLKEY_MULTIPLIER = "multiplier";
  public const string BBGAMLKEY_UNSTASH = "unstash"; //!< Key for the drop of stashable items (see also BBGAMLKEY_STASH)
  public const string BBGAMLKEY_QUANTITY = "qty";
  public const string BBGAMLKEY_SLOTS = "slots";
  public const string BBGAMLKEY_DICE_COUNT = "dice";
  public const string BBGAMLKEY_BASE_VALUE = "base";
  public const string BBGAMLKEY_COMBAT_ROUNDS = "rounds"; //!< Key for the rounds of combats, only relevant ofr bookmarks
  public const string BBGAMLKEY_COMBAT_NO_PLAYER = "noPlayer"; //!< Key for a combat without player bonus, not documented yet
  public const string BBGAMLKEY_COMBAT_ATTACK_ID = "attackID"; //!< KEY for the attack stat, only relevant for combats defined in items
  public const string BBGAMLKEY_REQUIRED_ID = "requiredID"; //!< Key for the ID of the required currency, only relevant for bookmarks
  public const string BBGAMLKEY_REQUIRED_QUANTITY = "requiredQty"; //!< Key for the quantity of the required currency, only relevant for bookmarks
  public const string BBGAMLKEY_PURCHASED_ID = "purchasedID"; //!< Key for the ID of the purchased currency, only relevant for bookmarks
  public const string BBGAMLKEY_PURCHASED_QUANTITY = "purchasedQty"; //!< Key for the quantity of the purchased currency, only relevant for bookmarks
  public const string BBGAMLKEY_TRADE_DESCRIPTION = "description"; //!< Key for the text description of allowd trades
  public const string BBGAMLKEY_TRADE_MAX = "maxAllowed"; //!< Key for the maxial times that this type of trade can be done
  public const string BBGAMLKEY_PARABREAK = "parabreak"; //!< Key for the parabreak item (see BBGAMLKEY_CLEARLINE for the difference between linebreak and parabreak)
  public const string BBGAMLKEY_INDENT = "indent"; //!< Key for the indent item, only relevant for newly created paragraphs
  public const string BBGAMLKEY_LINEBREAK = "linebreak"; //!< Key for linebreaks
  public const string BBGAMLKEY_CLEARLINE = "clearline"; //!< Key for the clearline item (in combination with BBGAMLKEY_LINEBREAK, it's a parabreak with a blank line)
  public const string BBGAMLKEY_DISPLAYID = "displayID"; //!< Key for the display ID, only relevabt for items
  public const string BBGAMLKEY_FILTER = "filter"; //!< Key for the requirement of an item. Can be a different item OR an expression
  public const string BBGAMLKEY_CONFIG = "config"; //!< Key for the items
  public const string BBGAMLKEY_CONFIG_KEY = "configKey"; //!< Key for the config key of an item
  public const string BBGAMLKEY_CONFIG_VALUE = "configValue"; //!< Key for the config value of an item
  public const string BBGAMLKEY_ZOMBIE_COMBAT_LINK = "zombat";
  public const string BBGAMLKEY_FFCOMBAT_LINK = "ffcombat";
  public const string BBGAMLKEY_ITEM_LINK = "itemLink";
  public const string BBGAMLKEY_RIDDLE_LINK = "riddle";
  public const string BBGAMLKEY_LINK_CLASS = "linkClass";
  public const string BBGAMLKEY_INPUT_LINK = "inputLink";
  public const string BBGAMLKEY_RIDDLE_QUESTION = "riddleQuestion";
  public const string BBGAMLKEY_RIDDLE_ANSWERS = "riddleAnswers";
  public const string BBGAMLKEY_RIDDLE_MAX_GUESSES = "maxGuesses";
  public const string BBGAMLKEY_RIDDLE_HINTS = "Hint Count";
  public const string BBGAMLKEY_RIDDLE_HINT1 = "Hint";
  public const string BBGAMLKEY_RIDDLE_HINT1_COUNT = "HintGuess#";
  public const string BBGAMLKEY_RIDDLE_HINT2 = "Hint2";
  public const string BBGAMLKEY_RIDDLE_HINT2_COUNT = "Hint2Guess#";

	
  public const string BBGAMLKEY_IMAGE = "image";
  public const string BBGAMLKEY_FONT = "font";
  public const string BBGAMLKEY_ALIGN = "align";
  public const string BBGAMLKEY_CENTER = "center";
  public const string BBGAMLKEY_JUSTIFY = "justify";
  public const string BBGAMLKEY_LEFT = "left";
  public const string BBGAMLKEY_TEXT = "text";
  public const string BBGAMLKEY_ACHIEVEMENT_ID = "achievementID"; //!< Key for the ID of an achievement
  public const string BBGAMLKEY_FORCEBREAK = "forcePagebreak"; //!< Key for the forcePagebreak item
  public const string BBGAMLKEY_PAGEBREAK = "pagebreak"; //!< Key for the pagebreak item
  public const string BBGAMLKEY_REQUIRED = "required"; //!< Key for the required tags
  public const string BBGAMLKEY_PROHIBITED = "prohibited"; //!< Key for the prohitited tags
  
  public const string BBGAMLKEY_TURNTO = "turnto"; //!< Key for the values of item expiration
  
  public const string BBGAMLKEY_ROLL_LINK = "roll"; //!< Key for roll links
  public const string BBGAMLKEY_STATROLL_LINK = "statRoll"; //!< Key for stat roll links
  public const string BBGAMLKEY_SKILL_LINK = "skill"; //!< Key for skill links
  public const string BBGAMLKEY_LUCK_LINK = "luck"; //!< Key for luck links
  public const string BBGAMLKEY_COMBAT_LINK = "combat"; //!< Key for combat links
  public const string BBGAMLKEY_TRADE_LINK = "trade"; //!< Key for trading links
	

  // item types used by the framework
  public const string BBITEM_TYPE_NAME = "playerName"; //!< Stat item for the player name
  public const string BBITEM_TYPE_ATTACK = "attackStat"; //!< Stat item for the attack stat
  public const string BBITEM_TYPE_DEFEND = "defendStat"; //!< Stat item for the defend stat
  public const string BBITEM_TYPE_LIFE = "lifeStat"; //!< Stat item for the life stat
  public const string BBITEM_TYPE_TALENT = "talentStat"; //!< Stat item for talent
  public const string BBITEM_TYPE_SHIELD = "shield"; //!< Stat item for a shield
  public const string BBITEM_TYPE_MISC = "misc"; //!< Generic type for misc items
  public const string BBITEM_TYPE_HIDDEN = "hidden"; //!< Generic type for hidden items
  public const string BBITEM_TYPE_KNOWLEDGE = "knowledge"; //!< Generic type for knowledge items
  public const string BBITEM_TYPE_STAT = "stat"; //!< Generic type for stat items
  public const string BBITEM_TYPE_MELEE = "melee";
  public const string BBITEM_TYPE_RANGED = "ranged";
  public const string BBITEM_TYPE_ARMOUR = "armour";
  public const string BBITEM_TYPE_HELMET = "helmet";
  public const string BBITEM_TYPE_GLOVES = "gloves";
  public const string BBITEM_TYPE_BOOTS = "boots";
  public const string BBITEM_TYPE_LEGS = "legArmour";
  public const string BBITEM_TYPE_RING = "ring";
  public const string BBITEM_TYPE_TRINKET = "trinket";
  public const string BBITEM_TYPE_PROXY = "proxy";
  public const string BBITEM_TYPE_RANGED_ATTACK = "rangedAttackStat"; //!< Stat item for the ranged attack stat
  public const string BBITEM_TYPE_AWARD = "award";
  public const string BBITEM_TYPE_ROLL = "roll";
  public const string BBITEM_TYPE_EXTRA = "extra";
  public const string BBITEM_TYPE_SECTION = "section"; //!< Key for the section tag
  public const string BBITEM_TYPE_SKILLCHECK = "skillcheck"; //!< Key for skill checks
  public const string BBITEM_TYPE_COMBAT = "combat"; //!< Key for game combats
  public const string BBITEM_TYPE_HEALING = "healing";
public const string BBITEM_TYPE_AILMENT = "ailment";
public const string BBITEM_TYPE_PERK = "perk";

  public const string BBITEM_TYPE_CASH = "currency";
  public const string BBITEM_TYPE_ENEMY = "enemy";
  public const string BBITEM_TYPE_BOOKMARK = "bookmark";
  public const string BBITEM_TYPE_ACHIEVEMENT = "achievement"; //! Key for achievements
  public const string BBITEM_TYPE_IMAGE_ACHIEVEMENT = "imageAchievement"; //! Key for images for achievements
  public const string BBITEM_TYPE_PLACED_BOOKMARK = "placedBookmark";
  public const string BBITEM_TYPE_BUFF = "buff";
  public const string BBITEM_TYPE_DEBUFF = "debuff";
	
	// hard-coded item IDs used for internal state management (created bit of the character)
  public const string BBGAML_ITEM_ID_CHARACTER_CREATED = "CharacterFullyCreated";
  public const string BBGAML_ITEM_ID_CHARACTER_DEAD = "BBCharacterIsDead";
  public const string BBGAML_ITEM_ID_DIFFICULTY_NOVICE = "DifficultyLevelNovice";
  public const string BBGAML_ITEM_ID_DIFFICULTY_BOOKWORM = "DifficultyLevelBookworm";
  public const string BBGAML_ITEM_ID_DIFFICULTY_CLASSIC = "DifficultyLevelClassic";

	// keys for the results of rolls in the framework
  public const string BBROLL_SKILL_STATUS_KEY = "didPassSkillCheck";
  public const string BBROLL_COMBAT_STATUS_KEY = "didWinCombat";

}
