/*
 * Numbers every switch from 0 up to PS_TOTAL, with PS_NULL at -1, outside that range. Members use
 * implicit numbering, so each value depends on everything declared above it: inserting or removing
 * an entry shifts all later values by one. Entries are grouped loosely by area or topic, and
 * several families, such as items, columns, memories and maps, are split over separate blocks
 * rather than kept contiguous.
 */
using UnityEngine;


public enum E_PSwitchs
{
	PS_NULL			=-1,

    PS_DUNGEON2A1			= 0,
    PS_DUNGEON2A2			,
    PS_DUNGEON2A3			,

    PS_DUNGEON4A1			,
    PS_DUNGEON4A2			,

    PS_DUNGEON5A1			,
    PS_DUNGEON5A2			,
    PS_DUNGEON5A3			,
    PS_DUNGEON5A4			,
    PS_DUNGEON5UP			,
    PS_BOSQUENOCHEA1		,
    PS_BOSQUENOCHEA2		,
    PS_BOSQUENOCHEA3		,
    PS_DUNGEON3BDOOR		,
    /// <summary>
    /// From 14 on, each messenger family has five MESSENGER_ entries followed by one _DEFEATED
    /// entry, six values per block: NASCAL is 14 to 18 with MEHIRIM_DEFEATED at 19, ERIOL is 20 to
    /// 25, and the run ends with BAAL_DEFEATED at 55.
    /// </summary>
    MESSENGER_NASCAL1		,
    MESSENGER_NASCAL2		,
    MESSENGER_NASCAL3		,
    MESSENGER_NASCAL4		,
    MESSENGER_NASCAL5		,
    MEHIRIM_DEFEATED		,
    MESSENGER_ERIOL1		,
    MESSENGER_ERIOL2		,
    MESSENGER_ERIOL3		,
    MESSENGER_ERIOL4		,
    MESSENGER_ERIOL5		,
    ERIOL_DEFEATED			,
    MESSENGER_MALEKITH1		,
    MESSENGER_MALEKITH2		,
    MESSENGER_MALEKITH3		,
    MESSENGER_MALEKITH4		,
    MESSENGER_MALEKITH5		,
    MALEKITH_DEFEATED		,
    MESSENGER_JONATHAN1		,
    MESSENGER_JONATHAN2		,
    MESSENGER_JONATHAN3		,
    MESSENGER_JONATHAN4		,
    MESSENGER_JONATHAN5		,
    JONATHAN_DEFEATED		,
    MESSENGER_NAMELESS1		,
    MESSENGER_NAMELESS2		,
    MESSENGER_NAMELESS3		,
    MESSENGER_NAMELESS4		,
    MESSENGER_NAMELESS5		,
    NAMELESS_DEFEATED		,
    MESSENGER_ERGO1			,
    MESSENGER_ERGO2			,
    MESSENGER_ERGO3			,
    MESSENGER_ERGO4			,
    MESSENGER_ERGO5			,
    ERGO_DEFEATED			,
    MESSENGER_BAAL1			,
    MESSENGER_BAAL2			,
    MESSENGER_BAAL3			,
    MESSENGER_BAAL4			,
    MESSENGER_BAAL5			,
    BAAL_DEFEATED			,
    SEWER_BLACK				,
    SEWER2_A1				,
    SEWER2_A2				,
    SEWER2_A3				,
    PS_BOSQUENOCHE_WATCHSEAL,
    CUTSCENE_CITYARRIVAL	,	
    CUTSCENE_ERGOAPPEARS	,	
    CUTSCENE_REDLADYFIGHT	,	
    CUTSCENE_REDLADYDIES	,	
    EXTERIOR_NAMELESSDEFEATED,	
    CITY_FIRSTREDLADY		,	
    MONTANAS_MIDBOSS		,	
    MONTANAS_OJOS			,	
    CITY1_EXITFIGHT			,	
    CITY1_ALLEYWAY			,	
    EXTARC_BRIDGEFIGHT		,	
    PS_BOSQUENOCHE_REDLADY	,
    DODGE_ALERT				,
    ARCANE_SAMEROOM			,
    /// <summary>
    /// ITEM000 is 75, so ITEM000 to ITEM024 run from 75 to 99; only in this block does an ITEMnn
    /// value equal 75 plus nn.
    /// </summary>
    ITEM000					,	
    ITEM001					,	
    ITEM002					,	
    ITEM003					,	
    ITEM004					,	
    ITEM005					,	
    ITEM006					,
    ITEM007					,	
    ITEM008					,	
    ITEM009					,	
    ITEM010					,	
    ITEM011					,	
    ITEM012					,	
    ITEM013					,
    ITEM014					,	
    ITEM015					,	
    ITEM016					,	
    ITEM017					,	
    ITEM018					,	
    ITEM019					,	
    ITEM020					,
    ITEM021					,	
    ITEM022					,	
    ITEM023					,	
    ITEM024					,	
    /// <summary>
    /// Eight prisoner switches sit at 100 to 107; the later DEADWANDERER block has nine, adding
    /// ZERO.
    /// </summary>
    PRISONERCAT				,
    PRISONERTRIBAL				,
    PRISONERSTRANGE				,
    PRISONERGHOST				,
    PRISONERHELM				,
    PRISONERDEMON				,
    PRISONERBIRD				,
    PRISONERMONSTER				,
    
    /// <summary>
    /// Column blocks hold six entries for NASCAL, 108 to 113, but only four for MANSION, 114 to
    /// 117.
    /// </summary>
    COLUMN_NASCAL1				,
    COLUMN_NASCAL2				,
    COLUMN_NASCAL3				,
    COLUMN_NASCAL4				,
    COLUMN_NASCAL5				,
    COLUMN_NASCAL6				,
    
    COLUMN_MANSION1				,
    COLUMN_MANSION2				,
    COLUMN_MANSION3				,
    COLUMN_MANSION4				,
    
    PUZZLE_MANSION1				,
    PUZZLE_MANSION2				,
    PUZZLE_MANSION3				,
    PUZZLE_MANSION4				,
    PUZZLE_MANSION5				,
    HALL_MANSION3				,
    MANSION_BIBLIO				,
    MANSION_CAJAS				,
    MANSION_SALA				,
    MANSION_PREBOSS				,
    MANSION_AMANSION				,
    MANSION_ALIVEMARIONETTES				,
    MANSION_FUCKYEAH				,
    MANSION_DRONE				,
    MANSION_MAGITECH				,
    MANSION_SEALS				,
    MANSION3_PSYCHO				,
    MANSION3_SUFFERING				,
    HALL3C_OTHERWORLD				,
    ELIENAI_APPEARS				,
    ENTER_THE_ARCANE				,
    MANSION2_FIRSTCINDER				,
    ARCANE_DREAMS				,
    VELEZ_SAYS_HI				,
    /// <summary>
    /// TUTTEXT_1 to TUTTEXT_11 are 142 to 152; TUTTEXT_12 and TUTTEXT_13 sit apart, at 167 and 168.
    /// </summary>
    TUTTEXT_1,
    TUTTEXT_2,
    TUTTEXT_3,
    TUTTEXT_4,
    TUTTEXT_5,
    TUTTEXT_6,
    TUTTEXT_7,
    TUTTEXT_8,
    TUTTEXT_9,
    TUTTEXT_10,
    TUTTEXT_11,
    ZERO_SHOWS,
    ELIENAI_IHATEYOU,
    ROMEO_ARCANE,
    
    /// <summary>
    /// ITEM025 is 156, not 100, because other switches lie between the item blocks, so an item's
    /// value can't be worked out from its number across blocks.
    /// </summary>
    ITEM025				,	
    ITEM026				,	
    ITEM027				,	
    ITEM028				,	
    ITEM029				,	
    ITEM030				,	
    ITEM031				,
    ITEM032				,	
    ITEM033				,	
    ITEM034				,
    
    MANSION_TRAPS,
    TUTTEXT_12,
    TUTTEXT_13,
    
    TORRE_DANGEROUS,
    FIRSTITEM,
    HAT,
    GREATSKELETON,
 
    /// <summary>
    /// Memory blocks hold five entries each: MEHIRIM is 173 to 177, and later JONATHAN is 205 to
    /// 209 and ERIOL 210 to 214.
    /// </summary>
    MEMORYMEHIRIM1,
    MEMORYMEHIRIM2,
    MEMORYMEHIRIM3,
    MEMORYMEHIRIM4,
    MEMORYMEHIRIM5,
    
    /// <summary>
    /// MAP_ZONAINICIAL is 178. Map switches run here up to 190 and reappear singly further down,
    /// such as MAP_CATEDRAL2 at 216.
    /// </summary>
    MAP_ZONAINICIAL,
    MAP_MANSION1ST,
    MAP_MANSIONBOSS,
    MAP_MANSIONATIC,
    MAP_MANSION3,
    MAP_MANSION4,
    MAP_ARCANE1,
    MAP_ARCANE2B,
    MAP_ARCANE3C,
    MAP_ARCANEPORTALS,
    MAP_CATEDRAL,
    MAP_FOLKLORE,
    MAP_VELEZSHOP,
    
    CATEDRAL3_HYDRA,
    KAME_SWITCHER,
    
    COLUMN_ERIOL1,
    COLUMN_ERIOL2,
    COLUMN_ERIOL3,
    COLUMN_ERIOL4,
    COLUMN_ERIOL5,
    COLUMN_ERIOL6,
    
    COLUMN_JONATHAN1,
    COLUMN_JONATHAN2,
    COLUMN_JONATHAN3,
    COLUMN_JONATHAN4,
    COLUMN_JONATHAN5,
    COLUMN_JONATHAN6,
    
    MEMORYJONATHAN1,
    MEMORYJONATHAN2,
    MEMORYJONATHAN3,
    MEMORYJONATHAN4,
    MEMORYJONATHAN5,
    
    MEMORYERIOL1,
    MEMORYERIOL2,
    MEMORYERIOL3,
    MEMORYERIOL4,
    MEMORYERIOL5,
    
    
    COMBAT_CATEDRAL,
    MAP_CATEDRAL2,
    MAP_CATEDRAL5,
    
    /// <summary>
    /// ITEM035 to ITEM054 are 218 to 237.
    /// </summary>
    ITEM035 ,	
    ITEM036 ,	
    ITEM037 ,	
    ITEM038 ,	
    ITEM039 ,	
    ITEM040 ,	
    ITEM041 ,
    ITEM042 ,	
    ITEM043 ,	
    ITEM044 ,	
    ITEM045 ,	
    ITEM046 ,	
    ITEM047 ,	
    ITEM048 ,	
    ITEM049 ,	
    ITEM050 ,	
    ITEM051 ,	
    ITEM052 ,	
    ITEM053 ,	
    ITEM054 ,	
    
    TALK_HYDRA ,	
    HALL_CATEDRAL4 ,	
    FOLKLORE_ROCK ,	
    FOLKLORE_RUINSPUZZLE ,	
    FOLKLORE_ENTRANCESTATUES ,	
    MAP_FOLKLORETEMPLE ,	
    FOLKLORE_CONVERSATION ,	
    FOLKLORE_CARDDOOR ,	
    FOLKLORE_TEMPLOFIRSTCUT ,	
    FOLKLORE_NOTHQUEEN ,	
    ALPHA_INFO ,	
    BUY_PRISON_KEY ,	
    BUY_LOST_MEMORY ,	
    HALL_FOLKLORE ,
	FOLKLORE_RUINSPART2,

    COLUMN_MALEKITH1,
    COLUMN_MALEKITH2,
    COLUMN_MALEKITH3,
    COLUMN_MALEKITH4,
    COLUMN_MALEKITH5,
    COLUMN_MALEKITH6,
    
    COLUMN_NAMELESS1 ,	
    COLUMN_NAMELESS2 ,	
    COLUMN_NAMELESS3 ,	
    COLUMN_NAMELESS4 ,	
    COLUMN_NAMELESS5 ,	
    COLUMN_NAMELESS6 ,	
    
    HALL2B_SHORTCUT,
    
    MEMORYMALEKITH1 ,	
    MEMORYMALEKITH2 ,	
    MEMORYMALEKITH3 ,	
    MEMORYMALEKITH4 ,	
    MEMORYMALEKITH5 ,	
    
    MEMORYNAMELESS1 ,	
    MEMORYNAMELESS2 ,	
    MEMORYNAMELESS3 ,	
    MEMORYNAMELESS4 ,	
    MEMORYNAMELESS5 ,	
    
    GRAVEN_VISIT ,	
    
    /// <summary>
    /// ITEM055 to ITEM074 are 277 to 296.
    /// </summary>
    ITEM055 ,	
    ITEM056 ,	
    ITEM057 ,	
    ITEM058 ,	
    ITEM059 ,	
    ITEM060 ,	
    ITEM061 ,
    ITEM062 ,	
    ITEM063 ,	
    ITEM064 ,	
    ITEM065 ,	
    ITEM066 ,	
    ITEM067 ,	
    ITEM068 ,	
    ITEM069 ,	
    ITEM070 ,	
    ITEM071 ,	
    ITEM072 ,	
    ITEM073 ,	
    ITEM074 ,	
    
    GRAVEN_VISIT2 ,	
    GRAVEN_DARKDJINN ,	
    HALL6 ,	
    GENERICUPBLOCK,	
    MAP_GRAVEN,	
    GRAVENMORE,	
    MAP_ROMEOTHRONE,	
    MAP_ARCANE4 ,	
    ROMEOTALK_ELIENAI ,	
    ROMEOTALK_NAMELESS,	
    ELIENAITALK_2MESSENGERS ,	
    ELIENAITALK_ERGODOOR,	
    ELIENAITALK_NAMELESS,	
    BUY_ERGOFRAGMENT ,	
    BUY_PIECEOFPAPER,	
    HALL_GRAVEN ,	
    HALL_4ESTACIONES ,	
    
    /// <summary>
    /// Nine ERGOTALK entries, 314 to 322.
    /// </summary>
    ERGOTALK1 ,	
    ERGOTALK2 ,	
    ERGOTALK3 ,	
    ERGOTALK4 ,	
    ERGOTALK5 ,	
    ERGOTALK6 ,	
    ERGOTALK7 ,	
    ERGOTALK8 ,	
    ERGOTALK9 ,	

    
    NAMELESS_FINALFIGHT ,	
    MAP_ALCANTARILLAS ,	
    MAP_ALCANTARILLASB ,	
    MAP_ALCANTARILLASC,	
    MAP_ALCANTARILLASD,	
    MAP_ALCANTARILLASE,	
    ALCANTARILLAS_FIGHT,	
    ALCANTARILLAS_FIGHT2,	
    SPRING ,	
    ELIENAI_GOBACK,	
    ARCANE_POSTINTERMISION ,	
    SEASON_RUNE ,	
    
    /// <summary>
    /// ITEM075 to ITEM094 are 335 to 354, and the next block follows with no gap, from ITEM095 at
    /// 355 to ITEM106 at 366.
    /// </summary>
    ITEM075 ,	
    ITEM076 ,	
    ITEM077 ,	
    ITEM078 ,	
    ITEM079 ,	
    ITEM080 ,	
    ITEM081 ,
    ITEM082 ,	
    ITEM083 ,	
    ITEM084 ,	
    ITEM085 ,	
    ITEM086 ,	
    ITEM087 ,	
    ITEM088 ,	
    ITEM089 ,	
    ITEM090 ,	
    ITEM091 ,	
    ITEM092 ,	
    ITEM093 ,	
    ITEM094 ,	

    ITEM095 ,	
    ITEM096 ,	
    ITEM097 ,	
    ITEM098 ,	
    ITEM099 ,	
    ITEM100 ,	
    ITEM101 ,
    ITEM102 ,	
    ITEM103 ,	
    ITEM104 ,	
    ITEM105 ,	
    ITEM106 ,	
    
    AUTUMN ,	
    MAP_4SEASONS ,	
    WINTER ,
    WINTERPREBOSS,
    HALL_4SEASONS ,	
    HALL8_FIGHT ,	
    ELIENAITALK_MANSION,	
    ELIENAITALK_FOLK ,	
    MAP_NOWHERE ,	
    MAP_INTERMISSION ,	
    
    /// <summary>
    /// These ending switches, 377 to 381, belong to a separate enum from Achievements:
    /// E_PSwitchs.ENDING_BAD is 377 while Achievements.ENDING_BAD is 1, and here BAD comes before
    /// GOOD.
    /// </summary>
    ENDING_BAD ,	
    ENDING_GOOD ,	
    ENDING_TRUE ,	
    ENDING_EARLY ,	
    ENDING_FUNNY,	
    
    /// <summary>
    /// KABALA entries run 382 to 390, with the plain KABALA last.
    /// </summary>
    KABALA_I1 ,	
    KABALA_C1 ,	
    KABALA_D1 ,	
    
    KABALA_C2 ,	
    KABALA_I2,	
    KABALA_D2 ,	
    KABALA_I3 ,	
    KABALA_D3 ,	
    KABALA ,		
    
    
    DEADWANDERERCAT        ,
    DEADWANDERERTRIBAL     ,
    DEADWANDERERSTRANGE    ,
    DEADWANDERERGHOST      ,
    DEADWANDERERHELM      ,
    DEADWANDERERDEMON     ,
    DEADWANDERERBIRD      ,
    DEADWANDERERMONSTER   ,
    DEADWANDERERZERO      ,


    /// <summary>
    /// GAIA entries are 400 to 409, then REPORT entries 410 to 416.
    /// </summary>
    GAIA_ENTRY01 ,	
    GAIA_ENTRY02,	
    GAIA_ENTRY03,	
    GAIA_ENTRY04,	
    GAIA_LADY05,	
    GAIA_NAMELESS06,	
    GAIA_ELIENAI07,	
    GAIA_HARAEL08,	
    GAIA_ROMEO09,	
    GAIA_VELEZ10,	

    REPORT_ENTRY01,
    REPORT_ENTRY02,
    REPORT_ENTRY03,
    REPORT_ENTRY04,
    REPORT_ENTRY05,
    REPORT_ENTRY06,
    REPORT_ENTRY07,


    HALL_INFIERNO,
    UPCUBE_INFIERNO,
    HALL3C_BEAMDOOR,
    
    /// <summary>
    /// ITEM107 and ITEM108 are 420 and 421; ITEM109 stands alone at 426.
    /// </summary>
    ITEM107,
    ITEM108,
    
    MAP_HALL2EX,
    MAP_HALL3EX,
    MAP_HALL1EX,
    MAP_HALL4EX,
    
    ITEM109,
    EX1UNLOCKED,
    
    KABALA_MAP,
    MAP_NIEVESECRET,
    FOLKLORE_SEALDOOR,

    /// <summary>
    /// ITEM110 to ITEM127 are 431 to 448, followed directly by JOKE01 to JOKE11 at 449 to 459.
    /// </summary>
    ITEM110,
    ITEM111,
    ITEM112,
    ITEM113,
    ITEM114,
    ITEM115,
    ITEM116,
    ITEM117,
    ITEM118,
    ITEM119,
    ITEM120,
    ITEM121,
    ITEM122,
    ITEM123,
    ITEM124,
    ITEM125,
    ITEM126,
    ITEM127,
    JOKE01,
    JOKE02,
    JOKE03,
    JOKE04,
    JOKE05,
    JOKE06,
    JOKE07,
    JOKE08,
    JOKE09,
    JOKE10,
    JOKE11,
    
    HELL1,
    HELL2,
    HELL3,
    
    MAP_INTERMISSION2,
    EXTRA_TIER ,	
    ERGOSEALS ,
    /// <summary>
    /// BULLY here is 466, unrelated to Achievements.BULLY, which is 23.
    /// </summary>
    BULLY,
    JOKEFOLKLORE,
	LTTREWARD1,
	LTTREWARD2,
	LTTREWARD3,
	ENTERDOOR_4,
	LIGHTDIALOG,
	
	/// <summary>
	/// PS_TOTAL is 473, one past the last switch, LIGHTDIALOG at 472, so it equals the number of
	/// switches; an entry placed after it would fall outside 0 to PS_TOTAL-1.
	/// </summary>
	PS_TOTAL
};
