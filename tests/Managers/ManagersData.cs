/*
 * Supplies the shared fixture for the manager tests: ManagersTest starts a game from the config
 * and player state that ManagersData holds as JSON text, and moves game time forward by raising
 * ServerTimestampManager.TimeOffsetSeconds and running one host frame. Derived tests call Start
 * first, then Wait to step time. Dispose puts the offset back to zero, so a later test begins
 * unshifted. ManagersData writes its JSON with single quotes inside verbatim strings, and Q turns
 * them into double quotes each time Config or State is read.
 */
using Talrora.Managers;

namespace Talrora.Tests.Managers
{
	/// <summary>Starts the game on the managers' data; game time moves by the game's own time offset.</summary>
	public abstract class ManagersTest : EngineTest
	{
		/// <summary>
		/// Disposes the world timer manager and zeroes the time offset before TestGame.Start, so
		/// neither a timer nor a clock shift left by an earlier game in the same process reaches
		/// the new one. The timer tests show that after Dispose, timers come back from the saved
		/// state, not from memory.
		/// </summary>
		protected static void Start()
		{
			WorldTimerManager.Dispose();
			ServerTimestampManager.TimeOffsetSeconds = 0;
			TestGame.Start(ManagersData.Config, ManagersData.State);
		}

		/// <summary>
		/// Offsets accumulate: each call adds to the shift. With a 60 second timer, Wait(50) then
		/// Wait(10) puts game time 60 seconds ahead, and the timer fires in the second call's
		/// frame.
		/// </summary>
		protected static void Wait(int seconds)
		{
			ServerTimestampManager.TimeOffsetSeconds += seconds;
			UnityEngine.Host.Frame();
		}

		/// <summary>
		/// Zeroes the offset before the base disposal, so a test that ends after Wait calls leaves
		/// no shifted clock behind.
		/// </summary>
		public override void Dispose()
		{
			ServerTimestampManager.TimeOffsetSeconds = 0;
			base.Dispose();
		}
	}

	/// <summary>A small config with one definition of each kind, and a player's state, for the managers' tests.</summary>
	public static class ManagersData
	{
		/// <summary>
		/// Holds one definition per section the managers read. The tests rely on these numbers: a
		/// timed order lasts one minute and then cools down for 30 seconds. The XP thresholds are
		/// 0, 50 and 150 for levels 1 to 3. train_1 unlocks at level 1, train_3 at level 2, and
		/// train_2 has unlock level -1. The farm shop item costs 120 coins, and the gems_small
		/// bundle grants 100 premium plus 3 wheat.
		/// </summary>
		public static string Config { get { return Q(@"{
'globals': { 'timed-order-duration': { 'value': '0:01:00' }, 'timed-order-cooldown': { 'value': '0:00:30' } },
'miscitems': { 'soft': { 'typeoverride': 'Currency' }, 'premium': { 'typeoverride': 'Currency' }, 'xp': { 'typeoverride': 'XP' } },
'goods': { 'wheat': { 'displaynameid': 'wheat', 'iconassetid': 'icon_wheat', 'storagetype': 'goods', 'sellprice': 2 },
	'bread': { 'displaynameid': 'bread', 'iconassetid': 'icon_bread', 'storagetype': 'goods' } },
'debrisclearers': { 'axe': { 'storagetype': 'build-mat' } },
'buildingmaterials': { 'plank': { 'storagetype': 'build-mat' } },
'buildingupgradematerials': { 'bolt': { 'storagetype': 'build-mat' } },
'fishingtools': { 'rod': { 'storagetype': 'build-mat' } },
'fish': { 'trout': { 'storagetype': 'goods', 'spawncurveid': 'pond' } },
'lockboxes': { 'box': { 'themeid': 'wood', 'qualityid': 'plain', 'loottableid': 'prize' } },
'lockboxthemes': { 'wood': { 'spriteassetid': 'box_wood' } },
'lockboxqualities': { 'plain': { 'spriteassetid': 'q_plain', 'materialassetid': 'm_plain' } },
'characters': { 'owl': { 'type': 'Character', 'prefabid': 'owl' } },
'buildings': { 'farm': { 'type': 'farm', 'groupid': 'farm', 'tier': 1, 'timetobuild': '0:00:10' },
	'barn': { 'type': 'storage', 'groupid': 'barn', 'tier': 1, 'storageitemtype': 'goods', 'storagecapacity': 50 },
	'station': { 'type': 'trainstation', 'groupid': 'station', 'tier': 1 } },
'productionbuildingslots': { 'default': { 'totalslots': 3, 'freeslots': 2 } },
'kittenbonuses': { 'kitten-bonus-shop-buildings': { 'buildingtypes': 'farm', 'incrementlevel1': 1, 'incrementpercentage1': -10 } },
'rushcurve': [ { 'time': 0, 'premiumcurrency': 0 }, { 'time': 3600, 'premiumcurrency': 10 } ],
'rushcurvemultipliers': { 'default': { 'multiplier': 1, 'decaystart': 0, 'decayend': 0 } },
'softcurrencyconversioncurve': [ { 'relativesoftcurrencyperc': 0, 'premiumcurrencycostperc': 0 }, { 'relativesoftcurrencyperc': 100, 'premiumcurrencycostperc': 100 } ],
'buildingupgradescurve': { 'farm': [ { 'tier': 2, 'coincost': 100, 'resource1': 'bolt', 'resourcecount1': 2 } ] },
'storageupgradecurve': { 'barn': [ { 'tier': 1, 'capacity': 50 }, { 'tier': 2, 'capacity': 75 } ] },
'fishspawncurves': { 'pond': [ { 'minlevel': 1, 'maxlevel': 10, 'weight': 1 } ] },
'buildingbonustypes': { 'speed': { 'displaynameid': 'speed' } },
'buildingbonuses': { 'farm': { 'b1': { 'bonustypeid': 'speed', 'bonusvalue': 5 } } },
'buildingbonusrequirements': { 'farm': { 'itemid': 'trout', 'curveid': 'c1' } },
'buildingbonusreqcurves': { 'c1': { 'l1': 3 } },
'accountxpcurve': { 'l1': 0, 'l2': 50, 'l3': 150 },
'softcurrencycapcurve': { 'l1': 1000, 'l2': 2000, 'l3': 4000 },
'accountlevelrewards': { 'l2': 'prize' },
'loottables': { 'and': { 'prize': [ { 'itemid': 'soft', 'mincount': 5, 'maxcount': 5, 'percentage': 100 } ] }, 'or': {}, 'gachabox': {} },
'timedrewards': {},
'trains': { 'train_1': { 'unlocklevel': 1 }, 'train_2': { 'unlocklevel': -1 }, 'train_3': { 'unlocklevel': 2 } },
'untimedorderscurve': { 'itemnames': { 'item1': 'wheat' },
	'l1': { 'minorders': 2, 'maxorders': 2, 'cooldown': '0:00:30', 'mincoinreward': 10, 'maxcoinreward': 10, 'minxpreward': 4, 'maxxpreward': 4,
		'itemweight1': 1, 'minitem1': 3, 'maxitem1': 3 } },
'untimedorderrewardscurve': { 'l1': { 'itemreward1': 'plank', 'itemrewardweight1': 1 } },
'timedorderscurve': { 'itemnames': { 'item1': 'wheat', 'item2': 'bread' },
	'l1': [ { 'fillcoinminreward': 20, 'fillcoinmaxreward': 20, 'fillxpminreward': 6, 'fillxpmaxreward': 6, 'completereward': 'box', 'completerewardcount': 1,
		'itemweight1': 1, 'minitem1': 2, 'maxitem1': 2 },
		{ 'fillcoinminreward': 30, 'fillcoinmaxreward': 30, 'fillxpminreward': 8, 'fillxpmaxreward': 8, 'completereward': 'plank', 'completerewardcount': 2,
		'itemweight2': 1, 'minitem2': 1, 'maxitem2': 1 } ] },
'placeablespawners': { 'rocks': { 'buildingid': 'farm', 'itemttlmin': '1:00:00', 'itemttlmax': '1:00:00', 'spawndelaymin': '0:01:00', 'spawndelaymax': '0:01:00',
	'respawndelaymin': '0:01:00', 'respawndelaymax': '0:01:00', 'spawnchancepercent': 100, 'maxactivecount': 1, 'totalcount': 1, 'markerids': 'm1' } },
'characterbark': { 'owl': { 'minlevel': 1, 'maxlevel': 10, 'unlockedlocid1': 'hoot', 'unlockedlocweight1': 1 } },
'shop': { 'shop_farm': { 'buildingid': 'farm', 'category': 'building', 'coincost': 120, 'maxcap': 2, 'accountleveltounlock': 1 } },
'shopcategories': { 'building': { 'displaynameid': 'buildings', 'displayindex': 1 } },
'region': { 'r1': { 'anchorcells': [0], 'defaultstate': 'unlocked', 'xpreward': 0, 'accountlevelrequired': 1, 'itemrequirements': {} } },
'world': { 'worlds': { 'default': { 'sectorids': ['s1'], 'assetid': 'World' } }, 'sectors': {},
	'placeables': { 'farm': { 'assetid': 'Farm', 'iconassetid': 'icon_farm', 'placeabletypeid': 'building', 'width': 2, 'height': 2, 'buildingtype': 'farm', 'buildingids': ['farm'] } },
	'celltypes': { 'grass': { 'walkpenalty': 0, 'placeabletypes': 'building', 'celltypeprefabs': { 'grass1': { 'shopid': 'shop_grass', 'assetid': 'CellGrass', 'iconassetid': 'icon_grass' } } } } },
'__gs': { 'quests': { 'q1': { 'questmodeltype': 'epic', 'priority': 1, 'activatemethod': 'push', 'visible': true, 'unlock': { 'eval': 'account.level >= 1' },
	'completion': { 'c1': { 'eval': 'true', 'target': 1 } }, 'rewards': {}, 'commands': {}, 'questchains': {} } }, 'rewards': {} },
'userreqs': {}, 'userreqvalues': {}, 'compoperators': {},
'iap': { 'gems_small': { 'active': true, 'activeinshop': true, 'androidbundleid': 'com.talrora.gems_small', 'premiumcurrencyvalue': 100,
	'bonusitemid1': 'wheat', 'bonusitemcount1': 3 } },
'clandefaults': { 'settingid': 'std' },
'clansettings': { 'std': { 'joinrequestcharacterlimit': 100, 'namecharacterlimit': 20, 'descriptioncharacterlimit': 200 } },
'clanroles': {}, 'clanpermission': {}, 'leagues': {}, 'tasks': [], 'taskpoints': {}, 'tasktypeinfo': {}
}"); } }

		/// <summary>
		/// A level 1 player with 0 XP, 500 soft and 20 premium currency, a coin capacity of 1000
		/// and 10 wheat; the remaining sections are empty. Against the config, 50 XP takes this
		/// player to level 2, and a gems_small purchase takes premium from 20 to 120 and wheat from
		/// 10 to 13.
		/// </summary>
		public static string State { get { return Q(@"{
'account': { 'level': 1, 'xp': 0, 'currencies': { 'soft': 500, 'premium': 20 }, 'coincapacity': 1000, 'goodsstoragecapacity': 50, 'buildingmaterialsstoragecapacity': 50 },
'inventory': { 'wheat': { 'count': 10 } },
'pendingitemchanges': {}, 'revertitems': {}, 'feeding': { 'buildings': {} }, 'fishing': { 'dist': 0, 'chunkdist': 0, 'chunks': [] },
'placeablespawners': {}, 'timedrewards': {}, 'audiosettings': {}, 'world': {}
}"); } }

		/// <summary>
		/// Replaces every single quote with a double quote, so the JSON above needs no escaping. A
		/// single quote inside a value would be turned as well, so none of the values here contain
		/// one.
		/// </summary>
		static string Q(string json)
		{
			return json.Replace('\'', '"');
		}
	}
}
