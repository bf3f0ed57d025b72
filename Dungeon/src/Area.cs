/*
 * Builds and runs each playable room of the dungeon. It lays out a grid of floor sections, places
 * walls and doorways, and fills the room with enemies, containers, lights, hazards and pickups; it
 * then moves, spawns and draws them while the room is active. A run starts with First, Retry or
 * Load, and each Next call picks the following room type from areaCount. CreateArea then runs a
 * layout builder, increments areaCount, calls CreateWalls, measures the depth-sort bounds and
 * calls Populate. Grid maps cells to indices into the preallocated Sections array, with -1 for
 * empty cells; Move, IsWall and the spawn helpers all read it. Entities come from fixed-size
 * XNPool instances that Populate clears, and later spawn calls draw from the freeSections list
 * Populate leaves behind.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using XN;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;
using System.IO;
using Microsoft.Xna.Framework.Audio;

namespace Dungeon
{
	public partial class Area
	{
        /// <summary>
        /// Five environments. The order matters: mayhemEnvironment is made by casting Next(5) and
        /// advanced with + 1, and LoadContent indexes wall textures by the same 0..4 values. Adding
        /// a value therefore also needs a texture folder and a larger environmentCount.
        /// </summary>
        public enum AreaEnvironment
        {
            Dungeon,
            Chambers,
            Underground,
            Temple,
            Infested,
        }

        /// <summary>
        /// Static, so the starting mayhem environment is drawn once per program run and shared by
        /// every Area instance. CreateArea reads it and then advances it, wrapping Infested back to
        /// Dungeon, so consecutive mayhem areas cycle through all five environments in order.
        /// </summary>
        private static AreaEnvironment mayhemEnvironment = (AreaEnvironment)XNMath.Random.Next(5);

        /// <summary>
        /// Room kinds. Next chooses them from areaCount, while First, Retry and mayhem choose them
        /// directly. CreateArea maps each kind to a layout builder and a lit flag, and Populate
        /// maps it to its contents.
        /// </summary>
        public enum AreaType
        {
            Random,
            Corridor,
            Arena,
            First,
            Chest,
            Champion,
            TrapdoorRoom,
            Boss,
            Final,
            Retry,
            Mayhem
        }

        /// <summary>
        /// Sides of a room. CreateWalls turns the previous room's ExitDirection into the opposite
        /// EntranceDirection, and DirectionFromRotation converts wall rotations into these values.
        /// </summary>
        public enum Direction
        {
            Up,
            Right,
            Down,
            Left
        }

        /// <summary>
        /// What must happen before the exit may open. Populate builds a keyhole or switches to
        /// match, and CreateArea marks the criteria as met from the start only for None.
        /// </summary>
        public enum ExitCriteria
        {
            None,
            Enemies,
            Key,
            Switches
        }

        /// <summary>
        /// Selects the row of wall textures and the floor surface; CreateArea or Load sets it
        /// before any section is initialised.
        /// </summary>
        public AreaEnvironment Environment;
        /// <summary>
        /// Type is the room currently built, and CreateWalls, Populate and Draw branch on it;
        /// nextType is what Next chose for the room after this one.
        /// </summary>
        public AreaType Type, nextType;
        /// <summary>
        /// Preallocated by the constructor. Only the first ActiveSections entries belong to the
        /// current room, and Grid cells hold indices into this array.
        /// </summary>
        public Section[] Sections;
        /// <summary>
        /// Sections holding the doorways. CreateWalls sets them from the chosen walls, and Populate
        /// keeps most contents out of them.
        /// </summary>
        public Section EntranceSection, ExitSection;
        public Direction EntranceDirection, ExitDirection;
        /// <summary>
        /// Fixed pool of 200 wall pieces. Only the first activeWalls entries are live, and
        /// CreateWalls, Populate and the champion code pick walls from them by index.
        /// </summary>
        private Wall[] walls;
        /// <summary>
        /// Walls carrying the doorways. exitWall's position and rotation are reused every time the
        /// exit sprite is reinitialised in OpenExit, CloseExit and Populate's fallback.
        /// </summary>
        private Wall entranceWall, exitWall;
        private XNSprite entrance, exit, entranceTop, exitTop;
        public Keyhole Keyhole;
        /// <summary>
        /// HasEntrance and HasExit decide whether Draw shows the doorway sprites and their tops.
        /// ExitOpen tracks whether the exit sprite currently shows an open texture.
        /// </summary>
        public bool HasEntrance, HasExit, ExitOpen;
        private ExitCriteria exitCriteria;
        /// <summary>
        /// Starts true only for rooms without exit criteria; OpenExit does nothing until it is
        /// true.
        /// </summary>
        private bool exitCriteriaMet;
        /// <summary>
        /// Chosen per room type in CreateArea. Lit rooms get torches in Populate and use the full
        /// set of masks in DrawLightMasks.
        /// </summary>
        public bool IsLit;
        private TimeSpan delay;
        /// <summary>
        /// Set by Next for hardcore players, with msgPart1 and msgPart2 as the two lines of text.
        /// </summary>
        private bool showMessage;
        private string msgPart1, msgPart2;
        private XNCamera2D camera;
        /// <summary>
        /// While true, the Camera property returns the area's own camera, HandleInput ignores the
        /// player and Draw pauses animation. OpenExit sets it together with a one-second
        /// lookAtTime.
        /// </summary>
        private bool lookAtPoint;
        private TimeSpan lookAtTime;
        /// <summary>
        /// Set by CreateBossArena so that Camera returns the fixed boss-room camera. Retry clears
        /// it, and so does a seal that becomes charged in DrawHidden.
        /// </summary>
        private bool bossCamera;

        // Graphics
        private Texture2D[,] straightWallTextures, doubleStraightWallTextures, cornerWallTextures, corner2WallTextures, corner3WallTextures, corner4WallTextures,
            corner2OppositeWallTextures, convexCornerWallTextures, convexCornerWithCornerWallTextures, convexWallTextures,
            singleWallTextures, straightWithCornerWallTextures, straightWithCorner2WallTextures;
        /// <summary>
        /// The exit sprite switches between the open and closed textures and, in the final room,
        /// the good or bad open texture. The entrance is always drawn open, and the top textures
        /// belong to separate sprites.
        /// </summary>
        private Texture2D doorwayOpenTexture, doorwayClosedTexture, doorwayExitGoodTexture, doorwayExitBadTexture, doorwayTopEntranceTexture, doorwayTopExitTexture;

        // Area generation
        public int ActiveSections;
        /// <summary>
        /// Number of live entries in walls. Each layout builder resets it to zero before
        /// CreateWalls builds the pieces.
        /// </summary>
        private int activeWalls;
        /// <summary>
        /// Indexed [x, y] in grid cells. A value of 0 or more is a Sections index, and -1 marks
        /// empty space. IsWall treats any negative value, and any cell off the grid, as solid.
        /// </summary>
        public int[,] Grid;
        private List<Point> adjacent;
        private List<Vector2> positions;
        /// <summary>
        /// freeSections holds Sections indices not yet used for placement; CreateWalls also borrows
        /// it briefly for wall indices. freeWalls holds wall indices that may still carry a torch,
        /// switch or hazard, and freeList is scratch space for GetFreeSectionFar.
        /// </summary>
        private List<int> freeSections, freeWalls, freeList;

        // Entities
        private Player player;
        public XNPool<Container> Containers;
        /// <summary>
        /// Count of explosive containers placed in this room. AddContainers caps it per
        /// environment, and Populate resets it to zero.
        /// </summary>
        private int explosiveContainerCount;
        /// <summary>
        /// Scratch list of four corner offsets. AddContainers hands out one per container so that
        /// containers in one section don't share a spot.
        /// </summary>
        private List<Vector2> sectionOffsets;
        public XNPool<Light> Lights;
        public XNPool<FloorSwitch> FloorSwitches;
        public Chest Chest;
        /// <summary>
        /// Draw shows Chest only while this is set. Populate clears it and sets it again when it
        /// places the chest.
        /// </summary>
        public bool HasChest;
        public TrapDoor TrapDoor;
        public GoldChest GoldChest;
        public XNPool<Seal> Seals;

        /// <summary>
        /// Pixel rectangle covering every active section. CreateArea computes it and passes it to
        /// XNSprite.SetDepthSortBounds.
        /// </summary>
        private Rectangle bounds;

        /// <summary>
        /// Both impact pools are capped at 50. Wall impacts are returned once their animation
        /// finishes. Floor impacts stay until Populate clears them, and once the pool is full
        /// AddFloorImpact moves the first active one.
        /// </summary>
        private XNPool<XNAnimatedSprite> wallImpacts;
        private XNPool<XNSprite> floorImpacts;
        private List<Texture2D> floorImpactTextures;

        // Area management
        private int areaCount, goldKeyCount, nextGoldKeyArea;
        /// <summary>
        /// Values of areaCount at which Next switches to a special room, set once in the
        /// constructor. Some values are shared: path and trapdoor both use 10 and 20, so one
        /// transition can show the area transition screen and also lead to a trapdoor room.
        /// </summary>
        private int areaIndexChampion, areaIndexChest;
        private int areaIndexPath1, areaIndexPath2;
        private int areaIndexArena1, areaIndexArena2;
        private int areaIndexTrapdoor1, areaIndexTrapdoor2, areaIndexTrapdoor3;
        private int areaIndexBoss1, areaIndexBoss2, areaIndexBoss3;
        private int areaIndexFinal;

        /// <summary>
        /// Scratch list for gold key placement: 0 stands for enemies, 1 for containers and 2 for a
        /// qualifying torch.
        /// </summary>
        private List<int> allocationList;

        // Champion mode
        private List<KeyValuePair<string, bool>> liveChampions, liveChampionsTemp;
        /// <summary>
        /// Fallback champion names, used once the saved champions copied for a room have all been
        /// placed.
        /// </summary>
        private List<string> defaultChampionNames;
        private XNPool<Champion> champions;
        public XNPool<Wisp> Wisps;
        private List<string> championSwitchStrings;

        /// <summary>
        /// When set, bosses carry no gold keys, and champions are added to boss rooms and to half
        /// of the generated rooms.
        /// </summary>
        public bool ChampionMode;

        // Mayhem mode
        private bool mayhem;
        private Texture2D flashTexture;
        /// <summary>
        /// Up to 100 flash animations. AddFlash creates them, and Draw returns each one once it
        /// finishes.
        /// </summary>
        private XNPool<XNAnimatedSprite> flashs;
        private TimeSpan spawnContainerTime, spawnLightTime;
        /// <summary>
        /// Spawn shortens the mayhem spawn interval by 0.1 seconds per level, adds blobs from level
        /// 2 and adds blob2s from level 4.
        /// </summary>
        public int MayhemLevel;
        
        // Enemies
        public XNPool<WildChest> WildChest;
        public XNPool<Boss1> Boss1;
        public XNPool<Boss2> Boss2;
        public XNPool<Boss3> Boss3;
        public XNPool<Boss4> Boss4;
        public XNPool<Boss5> Boss5;
        public XNPool<Boss6> Boss6;
        public XNPool<Fighter> Fighters;
        public XNPool<Fighter2> Fighter2s;
        public XNPool<Fighter3> Fighter3s;
        public XNPool<Tank> Tanks;
        public XNPool<Cube> Cubes;
        public XNPool<Mage> Mages;
        public XNPool<Sloth> Sloths;
        public XNPool<Imp> Imps;
        public XNPool<Imp2> Imp2s;
        public XNPool<ImpPot> ImpPots;
        public XNPool<ProfessorGold> ProfessorGolds;
        public XNPool<Toadstool> Toadstools;
        public XNPool<Toadstool2> Toadstool2s;
        public XNPool<Blob> Blobs;
        public XNPool<Blob2> Blob2s;
        public XNPool<Blob4> Blob4s;
        public XNPool<EvilChest> EvilChests;
        public XNPool<Firey> Fireys;
        public XNPool<Zombie> Zombies;
        public XNPool<Zombie2> Zombie2s;
        public XNPool<Zombie3> Zombie3s;
        /// <summary>
        /// spawnEnemyTime accumulates elapsed time between spawns in Spawn. CreateArea zeroes both
        /// timers for each new room.
        /// </summary>
        private TimeSpan spawnEnemyTime, totalSpawnTime;
        /// <summary>
        /// Limits SpawnMages to one wave per room; Populate clears it.
        /// </summary>
        private bool spawnedMages;

        // Hazards
        public XNPool<FloorSpikes> SpikesFloor;
        public XNPool<WallSpikes> SpikesWall;
        public XNPool<WallShooter> WallShooters;
        public XNPool<SpinningBlade> SpinningBlades;
        public XNPool<Teleporter> Teleporters;

        // Effects
        private XNSprite lightMask, chestLightMask, inChestLightMask, transitionMask, scanMask;
        /// <summary>
        /// TransitionIn is set when a room is first entered and TransitionOut by Next. While either
        /// is set, HandleInput ignores the player and Draw passes zero elapsed time to enemies.
        /// </summary>
        public bool TransitionIn, TransitionOut;
        /// <summary>
        /// Set to half a second by Next when the outgoing transition starts.
        /// </summary>
        private TimeSpan transitionDelay;
        /// <summary>
        /// Flags that Next sets when the coming room needs the area or the boss transition screen.
        /// </summary>
        private bool showAreaTransitionScreen;
        private bool showBossTransitionScreen;

        // Area 30
        public bool FinalArea;

        // Sounds
        SoundEffect doorCloseSound, doorOpenSound, flashSound;

        /// <summary>
        /// Preallocates 100 sections and 200 walls so room generation reuses objects, fixes the
        /// areaCount schedule of special rooms, and loads all content. ExitDirection starts as
        /// Right, so the first room's entrance is placed on a wall facing Left. nextGoldKeyArea
        /// starts at 2, so gold keys can be hidden from the second room on.
        /// </summary>
        public Area(ContentManager content, bool mayhem)
		{
            Sections = new Section[100];
            for (int i = 0; i < Sections.Length; i++)
            {
                Sections[i] = new Section();
            }
            walls = new Wall[200];
            for (int i = 0; i < walls.Length; i++)
            {
                walls[i] = new Wall();
                // Walls and the floor doorways share sort level 8, while the doorway top sprites
                // below are set to level 1.
                walls[i].SortLevel = 8;
            }
            entrance = new XNSprite();
            entrance.SortLevel = 8;
            exit = new XNSprite();
            exit.SortLevel = 8;
            entranceTop = new XNSprite();
            entranceTop.SortLevel = 1;
            exitTop = new XNSprite();
            exitTop.SortLevel = 1;
            adjacent = new List<Point>(4);
            positions = new List<Vector2>(4);
            freeSections = new List<int>();
            freeWalls = new List<int>();
            freeList = new List<int>();
            allocationList = new List<int>();
            camera = new XNCamera2D();
            ExitDirection = Direction.Right;
            nextGoldKeyArea = 2;
            this.mayhem = mayhem;
            // Schedule by the value of areaCount when Next runs: champion room after room 1, chest
            // room after 3, trapdoor rooms after 6, 10 and 20, arenas after 14 and 24, bosses
            // after 9, 19 and 29, and the final room after 30. The path indices 10 and 20 only
            // raise the area transition screen.
            areaIndexChampion = 1;
            areaIndexChest = 3;
            areaIndexTrapdoor1 = 6;
            areaIndexBoss1 = 9;
            areaIndexPath1 = 10;
            areaIndexTrapdoor2 = 10;
            areaIndexArena1 = 14;
            areaIndexBoss2 = 19;
            areaIndexPath2 = 20;
            areaIndexTrapdoor3 = 20;
            areaIndexArena2 = 24;
            areaIndexBoss3 = 29;
            areaIndexFinal = 30;
			// Content must be loaded before any room is built, because CreateWalls and Populate
			// use the textures and pools created there.
			LoadContent(content);
		}

		/// <summary>
		/// Loads the wall textures for each environment, the doorway, mask and flash textures and
		/// the sounds. It also runs each entity class's static Initialise and creates every pool at
		/// its fixed capacity. Pool sizes are hard caps for one room. For example, Imps holds 20,
		/// so Populate and SpawnImp create no further imp once all 20 are active and none has
		/// finished.
		/// </summary>
		public void LoadContent(ContentManager content)
		{
            // Must equal the number of AreaEnvironment values. Folder index i is the environment's
            // numeric value, so Dungeon reads Area/Environment0 and Infested reads
            // Area/Environment4.
            int environmentCount = 5;

            // Load textures
            straightWallTextures = new Texture2D[environmentCount, 1];
            doubleStraightWallTextures = new Texture2D[environmentCount, 1];
            cornerWallTextures = new Texture2D[environmentCount, 1];
            corner2WallTextures = new Texture2D[environmentCount, 1];
            corner3WallTextures = new Texture2D[environmentCount, 1];
            corner4WallTextures = new Texture2D[environmentCount, 1];
            corner2OppositeWallTextures = new Texture2D[environmentCount, 1];
            convexCornerWallTextures = new Texture2D[environmentCount, 1];
            convexCornerWithCornerWallTextures = new Texture2D[environmentCount, 1];
            convexWallTextures = new Texture2D[environmentCount, 1];
            singleWallTextures = new Texture2D[environmentCount, 1];
            straightWithCornerWallTextures = new Texture2D[environmentCount, 1];
            straightWithCorner2WallTextures = new Texture2D[environmentCount, 1];
            for (int i = 0; i < environmentCount; i++)
            {
                straightWallTextures[i, 0] = content.Load<Texture2D>("Area/Environment" + i + "/straight");
                doubleStraightWallTextures[i, 0] = content.Load<Texture2D>("Area/Environment" + i + "/doublestraight");
                cornerWallTextures[i, 0] = content.Load<Texture2D>("Area/Environment" + i + "/corner");
                corner2WallTextures[i, 0] = content.Load<Texture2D>("Area/Environment" + i + "/corner2");
                corner3WallTextures[i, 0] = content.Load<Texture2D>("Area/Environment" + i + "/corner3");
                corner4WallTextures[i, 0] = content.Load<Texture2D>("Area/Environment" + i + "/corner4");
                corner2OppositeWallTextures[i, 0] = content.Load<Texture2D>("Area/Environment" + i + "/corner2opposite");
                convexCornerWallTextures[i, 0] = content.Load<Texture2D>("Area/Environment" + i + "/convexcorner");
                convexCornerWithCornerWallTextures[i, 0] = content.Load<Texture2D>("Area/Environment" + i + "/convexcornerwithcorner");
                convexWallTextures[i, 0] = content.Load<Texture2D>("Area/Environment" + i + "/convex");
                singleWallTextures[i, 0] = content.Load<Texture2D>("Area/Environment" + i + "/single");
                straightWithCornerWallTextures[i, 0] = content.Load<Texture2D>("Area/Environment" + i + "/straightwithcorner");
                straightWithCorner2WallTextures[i, 0] = content.Load<Texture2D>("Area/Environment" + i + "/straightwithcorner2");
            }
            doorwayOpenTexture = content.Load<Texture2D>("Area/doorwayopen");
            doorwayClosedTexture = content.Load<Texture2D>("Area/doorwayclosed");
            doorwayExitGoodTexture = content.Load<Texture2D>("Area/doorwayexitgood");
            doorwayExitBadTexture = content.Load<Texture2D>("Area/doorwayexitbad");
            doorwayTopEntranceTexture = content.Load<Texture2D>("Area/doorwaytopentrance");
            doorwayTopExitTexture = content.Load<Texture2D>("Area/doorwaytopexit");
            // Each class's static Initialise runs before this area creates an instance of it, for
            // example Keyhole.Initialise before new Keyhole() and Chest.Initialise before new
            // Chest().
            Section.Initialise(content);
            Keyhole.Initialise(content);
            Keyhole = new Keyhole();
            Projectile.Initialise(content);
            MageProjectileCluster.Initialise(content);
            Enemy.Initialise(content);
            Gibs.Initialise(content);
            Fires.Initialise(content);
            FloorSpikes.Initialise(content);
            WallSpikes.Initialise(content);
            WallShooter.Initialise(content);
            SpinningBlade.Initialise(content);
            Teleporter.Initialise(content);
            Container.Initialise(content);
            Chest.Initialise(content);
            Chest = new Chest();
            Treasure.Initialise(content);
            Pickup.Initialise(content);
            Light.Initialise(content);
            Ripples.Initialise(content);
            FloatingTexts.Initialise();
            GoldChest = new GoldChest(content);
            TrapDoor.Initialise(content);
            TrapDoor = new TrapDoor();
            FloorSwitch.Initialise(content);
            Seal.Initialise(content);
            Champion.Initialise(content);
            Wisp.Initialise(content);

            // These capacities limit each room: one floor spike trap, three wall spikes, five wall
            // shooters, 20 containers, 30 lights, two floor switches and one of each boss.
            SpikesFloor = new XNPool<FloorSpikes>(1);
            SpikesWall = new XNPool<WallSpikes>(3);
            WallShooters = new XNPool<WallShooter>(5);
            SpinningBlades = new XNPool<SpinningBlade>(1);
            Teleporters = new XNPool<Teleporter>(1);
            Containers = new XNPool<Container>(20);
            Lights = new XNPool<Light>(30);
            FloorSwitches = new XNPool<FloorSwitch>(2);
            Seals = new XNPool<Seal>(1);
            champions = new XNPool<Champion>(3);
            Wisps = new XNPool<Wisp>(3);
            WildChest = new XNPool<WildChest>(1);
            Boss1 = new XNPool<Boss1>(1);
            Boss2 = new XNPool<Boss2>(1);
            Boss3 = new XNPool<Boss3>(1);
            Boss4 = new XNPool<Boss4>(1);
            Boss5 = new XNPool<Boss5>(1);
            Boss6 = new XNPool<Boss6>(1);
            Fighters = new XNPool<Fighter>(2);
            Fighter2s = new XNPool<Fighter2>(2);
            Fighter3s = new XNPool<Fighter3>(2);
            Tanks = new XNPool<Tank>(1);
            Cubes = new XNPool<Cube>(4);
            Mages = new XNPool<Mage>(10);
            Sloths = new XNPool<Sloth>(2);
            Imps = new XNPool<Imp>(20);
            Imp2s = new XNPool<Imp2>(10);
            ImpPots = new XNPool<ImpPot>(8);
            ProfessorGolds = new XNPool<ProfessorGold>(1);
            Toadstools = new XNPool<Toadstool>(3);
            Toadstool2s = new XNPool<Toadstool2>(3);
            Blobs = new XNPool<Blob>(20);
            Blob2s = new XNPool<Blob2>(10);
            Blob4s = new XNPool<Blob4>(6);
            EvilChests = new XNPool<EvilChest>(2);
            Fireys = new XNPool<Firey>(1);
            Zombies = new XNPool<Zombie>(2);
            Zombie2s = new XNPool<Zombie2>(20);
            Zombie3s = new XNPool<Zombie3>(1);

            wallImpacts = new XNPool<XNAnimatedSprite>(50);
            // Sort levels are set once here for every pooled sprite and are not changed when a
            // sprite is reused.
            foreach (var node in wallImpacts.AllNodes)
                node.Item.SortLevel = 2;
            floorImpacts = new XNPool<XNSprite>(50);
            foreach (var node in floorImpacts.AllNodes)
                node.Item.SortLevel = 9;
            floorImpactTextures = new List<Texture2D>();
            floorImpactTextures.Add(content.Load<Texture2D>("Area/floorholeopen"));

            // lightMask and inChestLightMask are drawn at double size. chestLightMask and scanMask
            // share one texture with the origin moved 150 pixels along Y, so a rotation toward the
            // player swings the shape around the chest's position instead of turning it about its
            // centre.
            lightMask = new XNSprite(content.Load<Texture2D>("Area/lightmask"));
            lightMask.Scale = new Vector2(2f);
            chestLightMask = new XNSprite(content.Load<Texture2D>("Area/chestlightmask"));
            chestLightMask.Origin = new Vector2(chestLightMask.Origin.X, chestLightMask.Origin.Y + 150);
            inChestLightMask = new XNSprite(content.Load<Texture2D>("Area/inchestlightmask"));
            inChestLightMask.Scale = new Vector2(2f);
            scanMask = new XNSprite(content.Load<Texture2D>("Area/chestlightmask"));
            scanMask.Origin = new Vector2(scanMask.Origin.X, scanMask.Origin.Y + 150);
            transitionMask = new XNSprite(content.Load<Texture2D>("Area/transitionmask"));
            // Starts at zero scale. Next sets it to 6 for the outgoing transition, and Retry
            // resets it to zero.
            transitionMask.Scale = Vector2.Zero;
            flashTexture = content.Load<Texture2D>("Enemies/Textures/flash");
            flashs = new XNPool<XNAnimatedSprite>(100);
            foreach (var node in flashs.AllNodes)
                node.Item.SortLevel = 1;

            sectionOffsets = new List<Vector2>(4);

            #region Champion mode
            championSwitchStrings = new List<string>()
            {
                "! ! !", "Uh!", "Hello", "Escape first", "Stop hitting me!", "Ouch!",
                "", "", "", "", "", "zzzzzzzz", "zzzzzz", "zzz", "zzzzzzzz", "Grrr!", "Get Him!"
            };
            defaultChampionNames = new List<string>()
            {
                "wanderer", "bramble", "quill", "marrow", "fennick", "lumo", "dask", "orrin", "pell"
            };
            // Pairs of champion name and flag. Populate copies this list into liveChampionsTemp,
            // so each listed champion is used at most once per room.
            liveChampions = new List<KeyValuePair<string, bool>>();
            liveChampionsTemp = new List<KeyValuePair<string, bool>>();
            #endregion

            doorCloseSound = content.Load<SoundEffect>("Sounds/slam");
            doorOpenSound = content.Load<SoundEffect>("Sounds/dooropen");
            flashSound = content.Load<SoundEffect>("Sounds/flash");
        }

        #region Areas

        /// <summary>
        /// Starts a run. In normal play it builds the first room and puts the transition mask on
        /// the entrance doorway. In mayhem it builds the mayhem arena, which has no drawn doorway,
        /// so the mask goes to EntranceSection and the mayhem music starts. The player must be
        /// stored before CreateArea, which calls player.Reset and player.SetArea.
        /// </summary>
        public void First(Player p)
        {
            player = p;
            TransitionIn = true;
            if (!mayhem)
            {
                CreateArea(AreaType.First);
                // The mask takes the entrance sprite's position and rotation, which CreateWalls
                // set during CreateArea.
                transitionMask.Position = entrance.Position;
                transitionMask.Rotation = entrance.Rotation;
            }
            else
            {
                CreateArea(AreaType.Mayhem);
                transitionMask.Position = EntranceSection.Position;
                XNMusic.Instance.Play("mayhem");
            }
        }

        /// <summary>
        /// Rebuilds play from the retry room. The camera overrides and the trapdoor are reset, and
        /// the environment is forced to Dungeon. CreateArea sets areaCount to the chest room index,
        /// so after its increment the count resumes at 4. The transition mask restarts at zero
        /// scale on the entrance before the boss transition screen is shown.
        /// </summary>
        public void Retry()
        {
            lookAtPoint = false;
            bossCamera = false;
            TrapDoor.Reset();
            TransitionIn = true;
            // The retry room always uses Dungeon, because CreateArea reads the environment from
            // the transition screen's selection.
            GameplayScreen.Instance.AreaTransitionScreen.SelectedEnvironment = AreaEnvironment.Dungeon;
            CreateArea(AreaType.Retry);
            transitionMask.Scale = new Vector2(0f);
            transitionMask.Position = entrance.Position;
            transitionMask.Rotation = entrance.Rotation;
            GameplayScreen.Instance.ShowBossTransitionScreen();
        }

        /// <summary>
        /// Builds a room from a text map instead of a generator. Each line is a grid row and each
        /// character a cell: 'x' leaves the cell empty, and 's' places a section at 160 pixels per
        /// cell. For example, the lines "xsx" and "sss" give a 3 by 2 grid with four sections,
        /// numbered column by column. The environment is fixed to Underground, and areaCount and
        /// the depth-sort bounds are left unchanged.
        /// </summary>
        public void Load(Stream fileStream, Player p)
        {
            player = p;
            TransitionIn = true;
            Environment = AreaEnvironment.Underground;

            int width;
            int height;
            List<string> lines = new List<string>();
            using (StreamReader reader = new StreamReader(fileStream))
            {
                string line = reader.ReadLine();
                // The first line fixes the width. Every later line must match it, or the exception
                // reports the 1-based number of the line that differs.
                width = line.Length;

                while (line != null)
                {
                    lines.Add(line);
                    if (line.Length != width)
                        throw new Exception(String.Format("The length of line {0} is " +
                            "different from all preceeding lines.", lines.Count));
                    line = reader.ReadLine();
                }
            }
            height = lines.Count;
            ActiveSections = 0;
            activeWalls = 0;
            // Every cell starts empty (-1), so cells never written below count as solid in IsWall.
            Grid = new int[width, height];
            for (int x = 0; x < width; x++)
            {
                for (int y = 0; y < height; y++)
                {
                    Grid[x, y] = -1;
                }
            }
            for (int x = 0; x < width; ++x)
            {
                for (int y = 0; y < height; ++y)
                {
                    char c = lines[y][x];
                    if (c != 'x')
                    {
                        // The index is written before CreateSection, because CreateSection
                        // advances ActiveSections after using it.
                        Grid[x, y] = ActiveSections;
                        CreateSection(c, x, y);
                    }
                }
            }
            // Loaded maps get both an entrance and an exit doorway, and are then populated and
            // handed to the player.
            CreateWalls(true, true);
            Populate();
            transitionMask.Position = entrance.Position;
            transitionMask.Rotation = entrance.Rotation;
            player.SetArea(this, false);
        }

        /// <summary>
        /// Only 's' creates a section. It initialises the next Sections entry with surface Any at
        /// cell (x, y), places it at (x * 160, y * 160) and advances ActiveSections.
        /// </summary>
        private void CreateSection(char type, int x, int y)
        {
            switch (type)
            {
                case 's':
                    Sections[ActiveSections].Initialise(Environment, SurfaceType.Any, new Point(x, y));
                    Sections[ActiveSections].Position = new Vector2(x * 160, y * 160);
                    ++ActiveSections;
                    break;
            }
        }

        /// <summary>
        /// Starts leaving the current room. The transition mask jumps to the exit doorway at scale
        /// 6 and a half-second transitionDelay begins. The next room type is chosen from areaCount,
        /// which at this point equals the number of rooms built so far. Checks run in order: with 9
        /// the next room is a boss room and the boss screen is flagged, and with 11 it is Random.
        /// </summary>
        public void Next()
        {
            TransitionOut = true;
            // Scale 6 and the exit's position and rotation set up the mask for the outgoing
            // transition.
            transitionMask.Scale = new Vector2(6f);
            transitionMask.Position = exit.Position;
            transitionMask.Rotation = exit.Rotation;
            transitionDelay = TimeSpan.FromSeconds(0.5);
            if (areaCount == areaIndexPath1 || areaCount == areaIndexPath2)
                showAreaTransitionScreen = true;
            if (areaCount == areaIndexChampion)
                nextType = AreaType.Champion;
            else if (areaCount == areaIndexChest)
                nextType = AreaType.Chest;
            else if (areaCount == areaIndexArena1 || areaCount == areaIndexArena2)
                nextType = AreaType.Arena;
            else if (areaCount == areaIndexTrapdoor1 || areaCount == areaIndexTrapdoor2 || areaCount == areaIndexTrapdoor3)
                nextType = AreaType.TrapdoorRoom;
            else if (areaCount == areaIndexBoss1 || areaCount == areaIndexBoss2 || areaCount == areaIndexBoss3)
            {
                nextType = AreaType.Boss;
                showBossTransitionScreen = true;
            }
            else if (areaCount == areaIndexFinal)
                nextType = AreaType.Final;
            else
                nextType = AreaType.Random;
            // Hardcore players get a two-line message when leaving room 10, just after the first
            // boss, and when leaving room 29, just before the third boss.
            if ((player.Hardcore) && (areaCount == areaIndexBoss1 + 1))
            {
                msgPart1 = "challenge accepted!";
                msgPart2 = "I await your presence";
                showMessage = true;
            }
            else if ((player.Hardcore) && areaCount == areaIndexBoss3)
            {
                msgPart1 = "gaze at the seal";
                msgPart2 = "to summon me";
                showMessage = true;
            }
        }

        /// <summary>
        /// Builds a room of the given type from start to finish. The order matters: CreateWalls
        /// needs the Grid the builder produced, and Populate needs the walls, EntranceSection and
        /// ExitSection. exitCriteriaMet is computed after Populate because Populate can reset
        /// exitCriteria to None when it cannot set the criteria up.
        /// </summary>
        private void CreateArea(AreaType type)
        {
            if (mayhem)
            {
                Environment = mayhemEnvironment;
                if (mayhemEnvironment == AreaEnvironment.Infested)
                    mayhemEnvironment = AreaEnvironment.Dungeon;
                else
                    mayhemEnvironment = mayhemEnvironment + 1;
            }
            else
            {
                // Outside mayhem the environment is whatever the transition screen has selected;
                // Retry sets that selection to Dungeon before calling here.
                Environment = GameplayScreen.Instance.AreaTransitionScreen.SelectedEnvironment;
            }

            Type = type;
            switch (type)
            {
                case AreaType.First:
                    IsLit = false;
                    CreateFirst();
                    break;
                case AreaType.Chest:
                    IsLit = false;
                    CreateChestRoom();
                    break;
                case AreaType.Random:
                    IsLit = true;
                    CreateRandom();
                    break;
                case AreaType.Corridor:
                    IsLit = true;
                    CreateCorridor();
                    break;
                case AreaType.Arena:
                    IsLit = true;
                    CreateArena();
                    break;
                case AreaType.Champion:
                    IsLit = true;
                    CreateChampionRoom();
                    break;
                case AreaType.TrapdoorRoom:
                    IsLit = false;
                    CreateTrapdoorRoom();
                    break;
                case AreaType.Boss:
                    IsLit = true;
                    CreateBossArena();
                    break;
                case AreaType.Final:
                    IsLit = true;
                    CreateFinal();
                    break;
                case AreaType.Mayhem:
                    IsLit = true;
                    CreateMayhemArena();
                    break;
                case AreaType.Retry:
                    IsLit = true;
                    CreateRetryRoom();
                    // Retry sets the count to the chest room index (3) before the increment below,
                    // so areaCount is 4 afterwards.
                    areaCount = areaIndexChest;
                    break;
            }
            // Incremented after the builder runs, so Populate sees the new count. For example, the
            // first room is populated with areaCount 1, and Next then chooses a champion room.
            areaCount++;

            // The first room and mayhem rooms get no drawn entrance, and mayhem rooms get no drawn
            // exit either. In mayhem, CreateWalls also skips choosing doorway walls altogether.
            CreateWalls(type != AreaType.First && !mayhem, !mayhem);
            // The bounds are the union of all section rectangles, with Position as each section's
            // centre. For a 5 by 3 boss arena of W by H sections whose first section is centred at
            // the origin, left is -W/2, right is 4W + W/2, up is -H/2 and down is 2H + H/2. That
            // gives a rectangle 5W by 3H.
            int left = 0;
            int right = 0;
            int up = 0;
            int down = 0;
            for (int i = 0; i < ActiveSections; i++)
            {
                Section s = Sections[i];
                Vector2 position = s.Position;
                if (i == 0)
                {
                    left = (int)(position.X - s.Width / 2f);
                    right = (int)(position.X + s.Width / 2f);
                    up = (int)(position.Y - s.Height / 2f);
                    down = (int)(position.Y + s.Height / 2f);
                }
                else
                {
                    if (position.X - s.Width / 2f < left)
                        left = (int)(position.X - s.Width / 2f);
                    if (position.X + s.Width / 2f > right)
                        right = (int)(position.X + s.Width / 2f);
                    if (position.Y - s.Height / 2f < up)
                        up = (int)(position.Y - s.Height / 2f);
                    if (position.Y + s.Height / 2f > down)
                        down = (int)(position.Y + s.Height / 2f);
                }
            }
            bounds = new Rectangle(left, up, right - left, down - up);
            XNSprite.SetDepthSortBounds(bounds);
            Populate();

            spawnEnemyTime = TimeSpan.Zero;
            totalSpawnTime = TimeSpan.Zero;
            // Rooms without exit criteria may open their exit at once; all others start with the
            // criteria unmet.
            exitCriteriaMet = exitCriteria == ExitCriteria.None;

            // After the player is placed, every enemy gets one 0.1-second update, so each has run
            // an update before the first frame is drawn.
            player.SetArea(this, mayhem);
            for (int i = 0; i < Enemy.AllEnemies.Count; i++)
                Enemy.AllEnemies[i].Update(TimeSpan.FromSeconds(0.1f));
        }

        /// <summary>
        /// Lays out the first room as two sections side by side, always on a Normal surface, with
        /// the exit closed and the Key criteria. The grid is 5 by 3, so the used cells (1,1) and
        /// (2,1) have empty cells on every side.
        /// </summary>
        private void CreateFirst()
        {
            ActiveSections = 0;
            activeWalls = 0;
            int width = 2;
            int height = 1;
            Grid = new int[width * 2 + 1, height * 2 + 1];
            for (int x = 0; x < width * 2 + 1; x++)
            {
                for (int y = 0; y < height * 2 + 1; y++)
                {
                    Grid[x, y] = -1;
                }
            }
            Section previous = null;
            Point gridPosition = new Point(1, 1);
            for (int x = 0; x < width; x++)
            {
                for (int y = 0; y < height; y++)
                {
                    if (x == 0 && y == 0)
                    {
                        Grid[gridPosition.X, gridPosition.Y] = 0;
                        Sections[0].Initialise(Environment, SurfaceType.Normal, gridPosition);
                        Sections[0].Position = Vector2.Zero;
                        previous = Sections[0];
                    }
                    else
                    {
                        gridPosition.X = x + 1;
                        gridPosition.Y = y + 1;
                        Grid[gridPosition.X, gridPosition.Y] = ActiveSections;
                        Sections[ActiveSections].Initialise(Environment, SurfaceType.Normal, gridPosition);
                        Sections[ActiveSections].Position = new Vector2(x * previous.Width, y * previous.Height);
                        previous = Sections[ActiveSections];
                    }
                    ++ActiveSections;
                }
            }
            ExitOpen = false;
            exitCriteria = ExitCriteria.Key;
        }

        /// <summary>
        /// Lays out a 3 by 3 room with exit criteria Enemies. Sections are filled column by column
        /// (x outer, y inner), so index = x * size + y. Index 4 is x = 1, y = 1, the middle cell at
        /// grid (2,2), which Populate reserves for the wild chest. The grid is 7 by 7, larger than
        /// needed, and every unused cell stays -1.
        /// </summary>
        private void CreateChestRoom()
        {
            ActiveSections = 0;
            activeWalls = 0;
            int size = 3;
            Grid = new int[size * 2 + 1, size * 2 + 1];
            for (int x = 0; x < size * 2 + 1; x++)
            {
                for (int y = 0; y < size * 2 + 1; y++)
                {
                    Grid[x, y] = -1;
                }
            }
            Section previous = null;
            Point gridPosition = new Point(1, 1);
            SurfaceType surface;
            // The surface follows the environment: Normal for Dungeon, Dust for Temple and Water
            // for every other environment. The later builders repeat the same rule.
            if (Environment == AreaEnvironment.Dungeon)
                surface = SurfaceType.Normal;
            else if (Environment == AreaEnvironment.Temple)
                surface = SurfaceType.Dust;
            else
                surface = SurfaceType.Water;
            for (int x = 0; x < size; x++)
            {
                for (int y = 0; y < size; y++)
                {
                    if (x == 0 && y == 0)
                    {
                        Grid[gridPosition.X, gridPosition.Y] = 0;
                        Sections[0].Initialise(Environment, surface, gridPosition);
                        Sections[0].Position = Vector2.Zero;
                        previous = Sections[0];
                    }
                    else
                    {
                        gridPosition.X = x + 1;
                        gridPosition.Y = y + 1;
                        Grid[gridPosition.X, gridPosition.Y] = ActiveSections;
                        Sections[ActiveSections].Initialise(Environment, surface, gridPosition);
                        // Each section is placed using the previous section's size, which requires
                        // all sections in a room to share one size. With sections W wide and H
                        // high, index 3 (x = 1, y = 0) sits at (W, 0).
                        Sections[ActiveSections].Position = new Vector2(x * previous.Width, y * previous.Height);
                        previous = Sections[ActiveSections];
                    }
                    ++ActiveSections;
                }
            }
            ExitOpen = false;
            exitCriteria = ExitCriteria.Enemies;
        }

        /// <summary>
        /// Lays out three sections in a row with no exit criteria but with the exit starting
        /// closed. Populate places a light switch on the first free wall and the wild chest on the
        /// exit section.
        /// </summary>
        private void CreateChampionRoom()
        {
            ActiveSections = 0;
            activeWalls = 0;
            int width = 3;
            int height = 1;
            Grid = new int[width * 2 + 1, height * 2 + 1];
            for (int x = 0; x < width * 2 + 1; x++)
            {
                for (int y = 0; y < height * 2 + 1; y++)
                {
                    Grid[x, y] = -1;
                }
            }
            Section previous = null;
            Point gridPosition = new Point(1, 1);
            SurfaceType surface;
            if (Environment == AreaEnvironment.Dungeon)
                surface = SurfaceType.Normal;
            else if (Environment == AreaEnvironment.Temple)
                surface = SurfaceType.Dust;
            else
                surface = SurfaceType.Water;
            for (int x = 0; x < width; x++)
            {
                for (int y = 0; y < height; y++)
                {
                    if (x == 0 && y == 0)
                    {
                        Grid[gridPosition.X, gridPosition.Y] = 0;
                        Sections[0].Initialise(Environment, surface, gridPosition);
                        Sections[0].Position = Vector2.Zero;
                        previous = Sections[0];
                    }
                    else
                    {
                        gridPosition.X = x + 1;
                        gridPosition.Y = y + 1;
                        Grid[gridPosition.X, gridPosition.Y] = ActiveSections;
                        Sections[ActiveSections].Initialise(Environment, surface, gridPosition);
                        Sections[ActiveSections].Position = new Vector2(x * previous.Width, y * previous.Height);
                        previous = Sections[ActiveSections];
                    }
                    ++ActiveSections;
                }
            }
            ExitOpen = false;
            exitCriteria = ExitCriteria.None;
        }

        /// <summary>
        /// Lays out two sections in a row with the exit closed and no criteria. Populate puts the
        /// trapdoor in whichever of the two is not the entrance.
        /// </summary>
        private void CreateTrapdoorRoom()
        {
            ActiveSections = 0;
            activeWalls = 0;
            int width = 2;
            int height = 1;
            Grid = new int[width * 2 + 1, height * 2 + 1];
            for (int x = 0; x < width * 2 + 1; x++)
            {
                for (int y = 0; y < height * 2 + 1; y++)
                {
                    Grid[x, y] = -1;
                }
            }
            Section previous = null;
            Point gridPosition = new Point(1, 1);
            SurfaceType surface;
            if (Environment == AreaEnvironment.Dungeon)
                surface = SurfaceType.Normal;
            else if (Environment == AreaEnvironment.Temple)
                surface = SurfaceType.Dust;
            else
                surface = SurfaceType.Water;
            for (int x = 0; x < width; x++)
            {
                for (int y = 0; y < height; y++)
                {
                    if (x == 0 && y == 0)
                    {
                        Grid[gridPosition.X, gridPosition.Y] = 0;
                        Sections[0].Initialise(Environment, surface, gridPosition);
                        Sections[0].Position = Vector2.Zero;
                        previous = Sections[0];
                    }
                    else
                    {
                        gridPosition.X = x + 1;
                        gridPosition.Y = y + 1;
                        Grid[gridPosition.X, gridPosition.Y] = ActiveSections;
                        Sections[ActiveSections].Initialise(Environment, surface, gridPosition);
                        Sections[ActiveSections].Position = new Vector2(x * previous.Width, y * previous.Height);
                        previous = Sections[ActiveSections];
                    }
                    ++ActiveSections;
                }
            }
            ExitOpen = false;
            exitCriteria = ExitCriteria.None;
        }

        /// <summary>
        /// Lays out a 5 by 5 arena with exit criteria Enemies. Here the grid is width + 2 by height
        /// + 2: exactly one empty cell of border around the 25 sections.
        /// </summary>
        private void CreateArena()
        {
            ActiveSections = 0;
            activeWalls = 0;
            int width = 5;
            int height = 5;
            Grid = new int[width + 2, height + 2];
            for (int x = 0; x < width + 2; x++)
            {
                for (int y = 0; y < height + 2; y++)
                {
                    Grid[x, y] = -1;
                }
            }
            Section previous = null;
            Point gridPosition = new Point(1, 1);
            SurfaceType surface;
            if (Environment == AreaEnvironment.Dungeon)
                surface = SurfaceType.Normal;
            else if (Environment == AreaEnvironment.Temple)
                surface = SurfaceType.Dust;
            else
                surface = SurfaceType.Water;
            for (int x = 0; x < width; x++)
            {
                for (int y = 0; y < height; y++)
                {
                    if (x == 0 && y == 0)
                    {
                        Grid[gridPosition.X, gridPosition.Y] = 0;
                        Sections[0].Initialise(Environment, surface, gridPosition);
                        Sections[0].Position = Vector2.Zero;
                        previous = Sections[0];
                    }
                    else
                    {
                        gridPosition.X = x + 1;
                        gridPosition.Y = y + 1;
                        Grid[gridPosition.X, gridPosition.Y] = ActiveSections;
                        Sections[ActiveSections].Initialise(Environment, surface, gridPosition);
                        Sections[ActiveSections].Position = new Vector2(x * previous.Width, y * previous.Height);
                        previous = Sections[ActiveSections];
                    }
                    ++ActiveSections;
                }
            }
            ExitOpen = false;
            exitCriteria = ExitCriteria.Enemies;
        }

        /// <summary>
        /// Lays out a 7 by 7 arena of 49 sections inside a 9 by 9 grid, with no exit criteria.
        /// CreateWalls then uses the section at grid cell (3,3), index 2 * 7 + 2 = 16, as both the
        /// entrance and the exit section.
        /// </summary>
        private void CreateMayhemArena()
        {
            ActiveSections = 0;
            activeWalls = 0;
            int width = 7;
            int height = 7;
            Grid = new int[width + 2, height + 2];
            for (int x = 0; x < width + 2; x++)
            {
                for (int y = 0; y < height + 2; y++)
                {
                    Grid[x, y] = -1;
                }
            }
            Section previous = null;
            Point gridPosition = new Point(1, 1);
            SurfaceType surface;
            if (Environment == AreaEnvironment.Dungeon)
                surface = SurfaceType.Normal;
            else if (Environment == AreaEnvironment.Temple)
                surface = SurfaceType.Dust;
            else
                surface = SurfaceType.Water;
            for (int x = 0; x < width; x++)
            {
                for (int y = 0; y < height; y++)
                {
                    if (x == 0 && y == 0)
                    {
                        Grid[gridPosition.X, gridPosition.Y] = 0;
                        Sections[0].Initialise(Environment, surface, gridPosition);
                        Sections[0].Position = Vector2.Zero;
                        previous = Sections[0];
                    }
                    else
                    {
                        gridPosition.X = x + 1;
                        gridPosition.Y = y + 1;
                        Grid[gridPosition.X, gridPosition.Y] = ActiveSections;
                        Sections[ActiveSections].Initialise(Environment, surface, gridPosition);
                        Sections[ActiveSections].Position = new Vector2(x * previous.Width, y * previous.Height);
                        previous = Sections[ActiveSections];
                    }
                    ++ActiveSections;
                }
            }
            ExitOpen = false;
            exitCriteria = ExitCriteria.None;
        }

        /// <summary>
        /// Lays out a 5 by 3 boss arena. Index is x * 3 + y, so Sections[7] is x = 2, y = 1, the
        /// middle section; the camera is fixed there, and the boss and seals appear there. Forcing
        /// ExitDirection to Right places this room's entrance on a wall facing Left, because
        /// CreateWalls derives EntranceDirection from it before storing the real exit direction.
        /// </summary>
        private void CreateBossArena()
        {
            ActiveSections = 0;
            activeWalls = 0;
            int width = 5;
            int height = 3;
            Grid = new int[width * 2 + 1, height * 2 + 1];
            for (int x = 0; x < width * 2 + 1; x++)
            {
                for (int y = 0; y < height * 2 + 1; y++)
                {
                    Grid[x, y] = -1;
                }
            }
            Section previous = null;
            Point gridPosition = new Point(1, 1);
            SurfaceType surface;
            if (Environment == AreaEnvironment.Dungeon)
                surface = SurfaceType.Normal;
            else if (Environment == AreaEnvironment.Temple)
                surface = SurfaceType.Dust;
            else
                surface = SurfaceType.Water;
            for (int x = 0; x < width; x++)
            {
                for (int y = 0; y < height; y++)
                {
                    if (x == 0 && y == 0)
                    {
                        Grid[gridPosition.X, gridPosition.Y] = 0;
                        Sections[0].Initialise(Environment, surface, gridPosition);
                        Sections[0].Position = Vector2.Zero;
                        previous = Sections[0];
                    }
                    else
                    {
                        gridPosition.X = x + 1;
                        gridPosition.Y = y + 1;
                        Grid[gridPosition.X, gridPosition.Y] = ActiveSections;
                        Sections[ActiveSections].Initialise(Environment, surface, gridPosition);
                        Sections[ActiveSections].Position = new Vector2(x * previous.Width, y * previous.Height);
                        previous = Sections[ActiveSections];
                    }
                    ++ActiveSections;
                }
            }
            ExitOpen = false;
            exitCriteria = ExitCriteria.Enemies;
            // The middle section's position and zoom 1 fix the boss camera, which Camera returns
            // while bossCamera is set.
            camera.Position = Sections[7].Position;
            camera.Zoom = 1f;
            bossCamera = true;
            ExitDirection = Direction.Right;
        }

        /// <summary>
        /// Lays out the final 3 by 3 room with the exit already open. FinalArea makes CreateWalls
        /// choose the good or bad exit texture, makes Populate place the gold chest in the middle
        /// section (index 4) and skip torches, and adds the gold chest and exit light masks.
        /// </summary>
        private void CreateFinal()
        {
            ActiveSections = 0;
            activeWalls = 0;
            int size = 3;
            Grid = new int[size * 2 + 1, size * 2 + 1];
            for (int x = 0; x < size * 2 + 1; x++)
            {
                for (int y = 0; y < size * 2 + 1; y++)
                {
                    Grid[x, y] = -1;
                }
            }
            Section previous = null;
            Point gridPosition = new Point(1, 1);
            SurfaceType surface;
            if (Environment == AreaEnvironment.Dungeon)
                surface = SurfaceType.Normal;
            else if (Environment == AreaEnvironment.Temple)
                surface = SurfaceType.Dust;
            else
                surface = SurfaceType.Water;
            for (int x = 0; x < size; x++)
            {
                for (int y = 0; y < size; y++)
                {
                    if (x == 0 && y == 0)
                    {
                        Grid[gridPosition.X, gridPosition.Y] = 0;
                        Sections[0].Initialise(Environment, surface, gridPosition);
                        Sections[0].Position = Vector2.Zero;
                        previous = Sections[0];
                    }
                    else
                    {
                        gridPosition.X = x + 1;
                        gridPosition.Y = y + 1;
                        Grid[gridPosition.X, gridPosition.Y] = ActiveSections;
                        Sections[ActiveSections].Initialise(Environment, surface, gridPosition);
                        Sections[ActiveSections].Position = new Vector2(x * previous.Width, y * previous.Height);
                        previous = Sections[ActiveSections];
                    }
                    ++ActiveSections;
                }
            }
            FinalArea = true;
            ExitOpen = true;
            exitCriteria = ExitCriteria.None;
        }

        /// <summary>
        /// Lays out three sections in a row with the exit open. Forcing ExitDirection to Right
        /// places this room's entrance on a wall facing Left, because CreateWalls reads it first.
        /// Populate places the chest in the middle section, index 1.
        /// </summary>
        private void CreateRetryRoom()
        {
            ActiveSections = 0;
            activeWalls = 0;
            int width = 3;
            int height = 1;
            Grid = new int[width * 2 + 1, height * 2 + 1];
            for (int x = 0; x < width * 2 + 1; x++)
            {
                for (int y = 0; y < height * 2 + 1; y++)
                {
                    Grid[x, y] = -1;
                }
            }
            Section previous = null;
            Point gridPosition = new Point(1, 1);
            SurfaceType surface;
            if (Environment == AreaEnvironment.Dungeon)
                surface = SurfaceType.Normal;
            else if (Environment == AreaEnvironment.Temple)
                surface = SurfaceType.Dust;
            else
                surface = SurfaceType.Water;
            for (int x = 0; x < width; x++)
            {
                for (int y = 0; y < height; y++)
                {
                    if (x == 0 && y == 0)
                    {
                        Grid[gridPosition.X, gridPosition.Y] = 0;
                        Sections[0].Initialise(Environment, surface, gridPosition);
                        Sections[0].Position = Vector2.Zero;
                        previous = Sections[0];
                    }
                    else
                    {
                        gridPosition.X = x + 1;
                        gridPosition.Y = y + 1;
                        Grid[gridPosition.X, gridPosition.Y] = ActiveSections;
                        Sections[ActiveSections].Initialise(Environment, surface, gridPosition);
                        Sections[ActiveSections].Position = new Vector2(x * previous.Width, y * previous.Height);
                        previous = Sections[ActiveSections];
                    }
                    ++ActiveSections;
                }
            }
            ExitOpen = true;
            exitCriteria = ExitCriteria.None;
            ExitDirection = Direction.Right;
        }

        /// <summary>
        /// Builds the wall pieces around the current Grid and then, outside mayhem, picks the
        /// doorways. The entrance goes on a random doorway-capable wall facing EntranceDirection,
        /// the opposite of the previous exit. The exit goes on the doorway-capable wall furthest in
        /// straight-line distance from the entrance section, and its direction is stored in
        /// ExitDirection for the next room. Both doorway sections get the Doorway surface and the
        /// wall's rotation.
        /// </summary>
        private void CreateWalls(bool hasEntrance, bool hasExit)
        {
            CreateSingleWalls();
            CreateConvexWalls();
            CreateStraightWithCorner2Walls();
            CreateStraightWithCornerWalls();
            CreateDoubleStraightWalls();
            CreateConvexCornerWithCornerWalls();
            CreateConvexCornerWalls();
            CreateStraightWalls();
            CreateCorner4Walls();
            CreateCorner3Walls();
            CreateCorner2OppositeWalls();
            CreateCorner2Walls();
            CreateCornerWalls();
            HasEntrance = hasEntrance;
            HasExit = hasExit;

            if (Type == AreaType.Mayhem)
            {
                // Mayhem has no doorways, so both doorway sections point to one fixed interior
                // cell.
                EntranceSection = Sections[Grid[3, 3]];
                ExitSection = Sections[Grid[3, 3]];
            }
            else
            {
                switch (ExitDirection)
                {
                    case Direction.Up:
                        EntranceDirection = Direction.Down;
                        break;
                    case Direction.Right:
                        EntranceDirection = Direction.Left;
                        break;
                    case Direction.Down:
                        EntranceDirection = Direction.Up;
                        break;
                    case Direction.Left:
                        EntranceDirection = Direction.Right;
                        break;
                }

                // freeSections is borrowed here for candidate wall indices; Populate clears it and
                // refills it with section indices afterwards.
                freeSections.Clear();
                for (int i = 0; i < activeWalls; i++)
                {
                    if (DirectionFromRotation(walls[i].Rotation) == EntranceDirection &&
                        walls[i].AllowDoorway)
                        freeSections.Add(i);
                }
                // The entrance wall is picked uniformly among the candidates facing
                // EntranceDirection.
                entranceWall = walls[freeSections[XNMath.Random.Next(freeSections.Count)]];
                EntranceSection = entranceWall.Section;
                if (hasEntrance)
                {
                    entrance.Initialise(doorwayOpenTexture);
                    // The floor doorway sits 57 pixels against the wall's facing direction and the
                    // top piece 24 pixels along it; the exit uses the same offsets.
                    entrance.Position = entranceWall.Position - XNMath.DirectionFromAngle(entranceWall.Rotation) * 57;
                    entrance.Rotation = entranceWall.Rotation;
                    entranceTop.Initialise(doorwayTopEntranceTexture);
                    entranceTop.Position = entranceWall.Position + XNMath.DirectionFromAngle(entranceWall.Rotation) * 24;
                    entranceTop.Rotation = entranceWall.Rotation;
                    // The section behind the entrance is re-initialised as a Doorway surface and
                    // turned to match the wall, even when the entrance sprite itself is hidden in
                    // the first room.
                    EntranceSection.Initialise(Environment, SurfaceType.Doorway, EntranceSection.GridPosition);
                    EntranceSection.Rotation = entranceWall.Rotation;
                }
                // Only a strictly greater distance replaces the current best, so on a tie the wall
                // earlier in the array wins.
                Wall furthestWall = null;
                float furthestDistance = 0f;
                for (int i = 0; i < activeWalls; i++)
                {
                    if (walls[i].AllowDoorway)
                    {
                        float distance = Vector2.Distance(EntranceSection.Position, walls[i].Position);
                        if (distance > furthestDistance)
                        {
                            furthestDistance = distance;
                            furthestWall = walls[i];
                        }
                    }
                }
                exitWall = furthestWall;
                ExitDirection = DirectionFromRotation(exitWall.Rotation);
                // An open exit in the final room shows the good texture only when the player holds
                // exactly 10 gold keys, is a champion or has defeated the master; otherwise it
                // shows the bad one.
                if (ExitOpen)
                {
                    if (!FinalArea)
                        exit.Initialise(doorwayOpenTexture);
                    else if (player.GoldKeys == 10 || player.Champion || player.MasterDefeated)
                        exit.Initialise(doorwayExitGoodTexture);
                    else
                        exit.Initialise(doorwayExitBadTexture);
                }
                else
                    exit.Initialise(doorwayClosedTexture);
                exit.Position = exitWall.Position - XNMath.DirectionFromAngle(exitWall.Rotation) * 57;
                exit.Rotation = exitWall.Rotation;
                exitTop.Initialise(doorwayTopExitTexture);
                exitTop.Position = exitWall.Position + XNMath.DirectionFromAngle(exitWall.Rotation) * 24;
                exitTop.Rotation = exitWall.Rotation;
                ExitSection = exitWall.Section;
                ExitSection.Initialise(Environment, SurfaceType.Doorway, ExitSection.GridPosition);
                ExitSection.Rotation = exitWall.Rotation;
            }
        }

        /// <summary>
        /// Empties every pool and per-room list, then fills the room according to mayhem or Type.
        /// First, Chest and Champion rooms return straight after their own contents. Retry,
        /// TrapdoorRoom, Boss, Final and generated rooms go on to torches, gold key placement and
        /// key handling. Any step that cannot place what the exit criteria need sets problem, and
        /// the last block then drops the criteria and opens the exit.
        /// </summary>
        private void Populate()
        {
            int amount;
            bool problem = false;
            // player.Reset runs before anything is placed, so later steps that read
            // player.Position, such as the first room's spotlight, see the reset position.
            player.Reset();
            Enemy.Reset();
            Gibs.AllGibs.Clear();
            Fires.AllFires.Clear();
            WildChest.Clear();
            Fighters.Clear();
            Fighter2s.Clear();
            Fighter3s.Clear();
            Tanks.Clear();
            Cubes.Clear();
            Mages.Clear();
            Sloths.Clear();
            Imps.Clear();
            Imp2s.Clear();
            ImpPots.Clear();
            ProfessorGolds.Clear();
            Toadstools.Clear();
            Toadstool2s.Clear();
            Blobs.Clear();
            Blob2s.Clear();
            Blob4s.Clear();
            EvilChests.Clear();
            Fireys.Clear();
            Zombies.Clear();
            Zombie2s.Clear();
            Zombie3s.Clear();
            Boss1.Clear();
            Boss2.Clear();
            Boss3.Clear();
            Boss4.Clear();
            Boss5.Clear();
            Boss6.Clear();
            SpinningBlades.Clear();
            Teleporters.Clear();
            SpikesWall.Clear();
            WallShooters.Clear();
            WallShooter.Projectiles.Clear();
            Lights.Clear();
            Containers.Clear();
            // Reset together with the container pool, because AddContainers caps explosives per
            // room with it.
            explosiveContainerCount = 0;
            SpikesFloor.Clear();
            FloorSwitches.Clear();
            HasChest = false;
            spawnedMages = false;
            floorImpacts.Clear();
            Pickup.AllPickups.Clear();
            Treasure.AllTreasure.Clear();
            Ripples.Clear();
            FloatingTexts.AllTexts.Clear();
            Seals.Clear();
            champions.Clear();
            Wisps.Clear();

            // Build list of free spaces/exits/walls
            freeSections.Clear();
            // Every active section starts free; each case below narrows or rebuilds the list.
            for (int i = 0; i < ActiveSections; i++)
                freeSections.Add(i);
            // Outside mayhem, walls of the entrance and exit sections are left out, so nothing is
            // mounted beside a doorway. Only walls allowed to carry a doorway qualify at all.
            freeWalls.Clear();
            for (int i = 0; i < activeWalls; i++)
            {
                if (!mayhem)
                {
                    if ((walls[i].AllowDoorway) && (walls[i].Section != EntranceSection) && (walls[i].Section != ExitSection))
                        freeWalls.Add(i);
                }
                else
                {
                    if ((walls[i].AllowDoorway))
                        freeWalls.Add(i);
                }
            }

            // Decorate area
            if (mayhem)
            {
                PopulateMayhem(freeSections, freeWalls);
            }
            else
            {
                switch (Type)
                {
                    case AreaType.First:
                        // Keyhole label
                        Wall keyholeWall = walls[2];
                        // In the first room the keyhole always goes on wall index 2, 50 pixels off
                        // the wall against its facing direction.
                        Keyhole.Initialise(keyholeWall.Position - XNMath.DirectionFromAngle(keyholeWall.Rotation) * 50, keyholeWall.Rotation, keyholeWall.Section);

                        // Spawn light
                        Light spot = Lights.Get().Item;
                        // The spotlight starts on the player's position. Returning here skips
                        // torches, gold keys and the key handling below.
                        spot.InitialiseSpot(player.Position);
                        return;
                    case AreaType.Chest:
                        // Ten Imp2s go into random sections other than the entrance and the middle
                        // one (index 4). Sections are not removed, so several imps may share one.
                        freeSections.Clear();
                        for (int i = 0; i < ActiveSections; i++)
                        {
                            if ((Sections[i] != EntranceSection) && (i != 4))
                                freeSections.Add(i);
                        }
                        for (int i = 0; i < 10; i++)
                        {
                            int index = XNMath.Random.Next(freeSections.Count);
                            Section section = Sections[freeSections[index]];
                            Imp2s.Get().Item.Initialise(this, section);
                        }
                        // The wild chest takes the reserved middle section.
                        WildChest.Get().Item.Initialise(this, Sections[4]);
                        return;
                    case AreaType.Champion:
                        // The switch goes on the first free wall, 40 pixels off it; that wall then
                        // leaves the free list and the wild chest takes the exit section.
                        int index0 = 0;
                        Wall wall0 = walls[freeWalls[index0]];
                        Light switch0 = Lights.Get().Item;
                        switch0.InitialiseSwitch(wall0.Position - XNMath.DirectionFromAngle(wall0.Rotation) * 40,
                            wall0.Rotation, this, wall0.Section);
                        freeWalls.RemoveAt(index0);
                        WildChest.Get().Item.Initialise(this, ExitSection);
                        return;
                    case AreaType.Retry:
                        // The retry room's chest sits in the middle section, and HasChest makes
                        // Draw show it.
                        Chest.Initialise(this, Sections[1]);
                        HasChest = true;
                        break;
                    case AreaType.TrapdoorRoom:
                        // The trapdoor takes whichever of the two sections is not the entrance.
                        TrapDoor.Initialise((Sections[0] == EntranceSection) ? Sections[1] : Sections[0]);
                        break;
                    case AreaType.Boss:
                        // Each environment has its own boss in the middle section (index 7).
                        // Outside champion mode, the Dungeon, Chambers and Underground bosses
                        // carry one gold key and Temple's carries two. Infested's carries enough
                        // to bring the player to 10, for example 3 when the player holds 7.
                        switch (Environment)
                        {
                            case AreaEnvironment.Dungeon:
                                Boss1 boss1 = Boss1.Get().Item;
                                boss1.Initialise(this, Sections[7]);
                                if (!ChampionMode)
                                    boss1.GivePickup(PickupType.GoldKey);
                                Pickup.Add(PickupType.Betty, ExitSection);
                                break;
                            case AreaEnvironment.Chambers:
                                Boss2 boss2 = Boss2.Get().Item;
                                boss2.Initialise(this, Sections[7]);
                                if (!ChampionMode)
                                    boss2.GivePickup(PickupType.GoldKey);
                                Pickup.Add(PickupType.Houdini, ExitSection);
                                break;
                            case AreaEnvironment.Underground:
                                Boss4 boss4 = Boss4.Get().Item;
                                boss4.Initialise(this, Sections[7]);
                                if (!ChampionMode)
                                    boss4.GivePickup(PickupType.GoldKey);
                                Pickup.Add(PickupType.Houdini, ExitSection);
                                break;
                            case AreaEnvironment.Temple:
                                Boss3 boss3 = Boss3.Get().Item;
                                boss3.Initialise(this, Sections[7]);
                                if (!ChampionMode)
                                {
                                    boss3.GivePickup(PickupType.GoldKey);
                                    boss3.GivePickup(PickupType.GoldKey);
                                }
                                // Temple and Infested boss rooms also get a seal in the middle
                                // section, which DrawHidden can charge to summon the sixth boss.
                                Seals.Get().Item.Initialise(this, Sections[7]);
                                break;
                            case AreaEnvironment.Infested:
                                Boss5 boss5 = Boss5.Get().Item;
                                boss5.Initialise(this, Sections[7]);
                                if (!ChampionMode)
                                {
                                    for (int i = player.GoldKeys; i < 10; i++)
                                        boss5.GivePickup(PickupType.GoldKey);
                                    // Setting goldKeyCount to 6 stops the gold key block below
                                    // from adding any more keys.
                                    goldKeyCount = 6;
                                }
                                Seals.Get().Item.Initialise(this, Sections[7]);
                                break;
                        }

                        #region Champion mode

                        if (ChampionMode)
                        {
                            // Each champion takes a random entry from the temporary copy, which is
                            // then removed, so none repeats in one room. Once the copy is empty,
                            // default names are used with a random flag. Champions stand at random
                            // walls among all active walls, not only free ones.
                            liveChampionsTemp.Clear();
                            liveChampionsTemp.AddRange(liveChampions);
                            
                            // Next(3) gives 0..2, so one to three champions are placed.
                            int championCount = XNMath.Random.Next(3) + 1; // 1 .. 3
                            for (int i = 0; i < championCount; i++)
                            {
                                if (liveChampionsTemp.Count > 0)
                                {
                                    int index = XNMath.Random.Next(liveChampionsTemp.Count);
                                    champions.Get().Item.Initialise(liveChampionsTemp[index].Key,
                                        liveChampionsTemp[index].Value, this, walls[XNMath.Random.Next(activeWalls)]);
                                    liveChampionsTemp.RemoveAt(index);
                                }
                                else
                                {
                                    champions.Get().Item.Initialise(defaultChampionNames[XNMath.Random.Next(defaultChampionNames.Count)],
                                        XNMath.Random.Next(2) == 1, this, walls[XNMath.Random.Next(activeWalls)]);
                                }
                            }
                        }

                        #endregion
                        break;
                    case AreaType.Final:
                        // The gold chest goes in the middle of the 3 by 3 final room, with the
                        // player's champion flag passed along.
                        GoldChest.Initialise(this, Sections[4], player.Champion);
                        break;
                    default:

                        #region Additional area features

                        // Build list of free sections
                        freeSections.Clear();
                        // For generated rooms, the free sections exclude both doorway sections.
                        for (int i = 0; i < ActiveSections; i++)
                        {
                            if ((Sections[i] != EntranceSection) && (Sections[i] != ExitSection))
                                freeSections.Add(i);
                        }

                        // Create exit criteria
                        if (exitCriteria != ExitCriteria.None)
                        {
                            switch (exitCriteria)
                            {
                                case ExitCriteria.Key:
                                    // Key rooms need a free wall for the keyhole. Without one, the
                                    // criteria are dropped and problem opens the exit at the end.
                                    if (freeWalls.Count > 0)
                                    {
                                        // Create keyhole on wall
                                        int index = XNMath.Random.Next(freeWalls.Count);
                                        Wall w = walls[freeWalls[index]];
                                        Keyhole.Initialise(w.Position - XNMath.DirectionFromAngle(w.Rotation) * 50, w.Rotation, w.Section);
                                        freeWalls.RemoveAt(index);
                                    }
                                    else
                                    {
                                        problem = true;
                                        exitCriteria = ExitCriteria.None;
                                    }
                                    break;
                                case ExitCriteria.Switches:
                                    // Switch kind: floor switches (0) in Dungeon, Chambers and
                                    // Underground, wall light switches (1) in Temple, and either
                                    // at random in Infested.
                                    int switchKind = 0;
                                    if ((Environment == AreaEnvironment.Dungeon) || (Environment == AreaEnvironment.Chambers) || (Environment == AreaEnvironment.Underground))
                                        switchKind = 0;
                                    else if (Environment == AreaEnvironment.Temple)
                                        switchKind = 1;
                                    else
                                        switchKind = XNMath.Random.Next(2);
                                    if (switchKind == 0)
                                    {
                                        // One or two floor switches, each in its own section,
                                        // which leaves the free list. Dungeon surrounds each with
                                        // one to four wood containers, and Chambers, Underground
                                        // and Infested with organic ones. Temple gets none,
                                        // because it always takes the light switch branch.
                                        int n = XNMath.Random.Next(2) + 1; // 1 or 2
                                        if (freeSections.Count > 0)
                                        {
                                            for (int i = 0; i < n; i++)
                                            {
                                                if (freeSections.Count <= 0)
                                                    break;
                                                int index = XNMath.Random.Next(freeSections.Count);
                                                Section s = Sections[freeSections[index]];
                                                FloorSwitch fs = FloorSwitches.Get().Item;
                                                fs.Initialise(this, s, Vector2.Zero, true, true);

                                                switch (Environment)
                                                {
                                                    case AreaEnvironment.Dungeon:
                                                        AddContainers(Container.ContainerType.Wood, XNMath.Random.Next(4) + 1, s);
                                                        break;
                                                    case AreaEnvironment.Chambers:
                                                        AddContainers(Container.ContainerType.Organic, XNMath.Random.Next(4) + 1, s);
                                                        break;
                                                    case AreaEnvironment.Underground:
                                                        AddContainers(Container.ContainerType.Organic, XNMath.Random.Next(4) + 1, s);
                                                        break;
                                                    case AreaEnvironment.Infested:
                                                        AddContainers(Container.ContainerType.Organic, XNMath.Random.Next(4) + 1, s);
                                                        break;
                                                }
                                               
                                                freeSections.RemoveAt(index);
                                            }
                                        }
                                        else
                                            problem = true;
                                    }
                                    else
                                    {
                                        // One to three light switches on free walls, 40 pixels off
                                        // the wall; each wall used is removed from the list.
                                        int n = XNMath.Random.Next(3) + 1; // 1 .. 3
                                        if (freeWalls.Count > 0)
                                        {
                                            for (int i = 0; i < n; i++)
                                            {
                                                if (freeWalls.Count <= 0)
                                                    break;
                                                int index = XNMath.Random.Next(freeWalls.Count);
                                                Wall w = walls[freeWalls[index]];
                                                Light lightSwitch = Lights.Get().Item;
                                                lightSwitch.InitialiseSwitch(w.Position - XNMath.DirectionFromAngle(w.Rotation) * 40,
                                                    w.Rotation, this, w.Section);
                                                freeWalls.RemoveAt(index);
                                            }
                                        }
                                        else
                                            problem = true;
                                    }
                                    break;
                            }
                        }

                        // Add slothful - arena only
                        if ((Type == AreaType.Arena) && (Sloths.AvailableCount > 0))
                            Sloths.Get().Item.Initialise(this, ExitSection);

                        // Add chest
                        if ((freeSections.Count > 0) && (XNMath.Random.Next(3) == 1))
                        {
                            // One room in three gets a chest in a random free section, which then
                            // leaves the list.
                            amount = XNMath.Random.Next(freeSections.Count);
                            Section s = Sections[freeSections[amount]];
                            Chest.Initialise(this, s);
                            HasChest = true;
                            freeSections.RemoveAt(amount);
                        }
                        
                        // Add imps
                        amount = 4;
                        // Up to four imps. Their sections stay on the free list, so imps may share
                        // sections with later contents.
                        for (int i = 0; i < amount; i++)
                        {
                            if (freeSections.Count > 0)
                            {
                                int index = XNMath.Random.Next(freeSections.Count);
                                Section s = Sections[freeSections[index]];
                                if (Imps.AvailableCount > 0)
                                    Imps.Get().Item.Initialise(this, s);
                            }
                        }

                        // Environment specific enemies
                        switch (Environment)
                        {
                            case AreaEnvironment.Dungeon:
                                // The environment routines receive the same freeSections and
                                // freeWalls lists and shrink them as they place things. Whatever
                                // remains afterwards is what GetFreeSection and GetFreeSectionFar
                                // pick from during play.
                                PopulateDungeon(freeSections, freeWalls);
                                break;
                            case AreaEnvironment.Chambers:
                                PopulateChambers(freeSections, freeWalls);
                                break;
                            case AreaEnvironment.Underground:
                                PopulateUnderground(freeSections, freeWalls);
                                break;
                            case AreaEnvironment.Temple:
                                PopulateTemple(freeSections, freeWalls);
                                break;
                            case AreaEnvironment.Infested:
                                PopulateInfested(freeSections, freeWalls);
                                break;
                        }

                        #region Champion mode

                        if (ChampionMode)
                        {
                            // In champion mode, half of the generated rooms get one to three
                            // champions, chosen as in boss rooms.
                            if (XNMath.Random.Next(2) == 1)
                            {
                                liveChampionsTemp.Clear();
                                liveChampionsTemp.AddRange(liveChampions);

                                int championCount = XNMath.Random.Next(3) + 1; // 1 .. 3
                                for (int i = 0; i < championCount; i++)
                                {
                                    if (liveChampionsTemp.Count > 0)
                                    {
                                        int index = XNMath.Random.Next(liveChampionsTemp.Count);
                                        champions.Get().Item.Initialise(liveChampionsTemp[index].Key,
                                            liveChampionsTemp[index].Value, this, walls[XNMath.Random.Next(activeWalls)]);
                                        liveChampionsTemp.RemoveAt(index);
                                    }
                                    else
                                    {
                                        champions.Get().Item.Initialise(defaultChampionNames[XNMath.Random.Next(defaultChampionNames.Count)],
                                            XNMath.Random.Next(2) == 1, this, walls[XNMath.Random.Next(activeWalls)]);
                                    }
                                }
                            }
                        }
                            
                        #endregion

                        #endregion
                        break;
                }
            }

                // Torches
                if ((IsLit) && (!FinalArea))
                {
                    // Lit rooms get torches on free walls. Boss and mayhem rooms fill every free
                    // wall up to the lights still available. In boss rooms the first three torches
                    // are created with the flag set and each carries a heart.
                    if ((Type == AreaType.Boss) || (mayhem))
                    {
                        int torchCount = 0;
                        amount = freeWalls.Count;
                        if (amount > Lights.AvailableCount)
                            amount = Lights.AvailableCount;
                        for (int i = 0; i < amount; i++)
                        {
                            if (freeWalls.Count <= 0)
                                break;
                            int index = XNMath.Random.Next(freeWalls.Count);
                            Wall w = walls[freeWalls[index]];
                            Light torch = Lights.Get().Item;
                            if (mayhem)
                            {
                                torch.InitialiseTorch(w.Position - XNMath.DirectionFromAngle(w.Rotation) * 40,
                                    w.Rotation, this, w.Section, false);
                            }
                            else
                            {
                                if (torchCount < 3)
                                {
                                    torch.InitialiseTorch(w.Position - XNMath.DirectionFromAngle(w.Rotation) * 40,
                                        w.Rotation, this, w.Section, true);
                                    torch.GivePickup(PickupType.Heart);
                                }
                                else
                                    torch.InitialiseTorch(w.Position - XNMath.DirectionFromAngle(w.Rotation) * 40,
                                        w.Rotation, this, w.Section, false);
                                torchCount++;
                            }
                            freeWalls.RemoveAt(index);
                        }
                    }
                    else
                    {
                        // Other lit rooms get half as many torches as sections, using Math.Round's
                        // default round-half-to-even, so 25 sections give 12 and 9 give 4. random
                        // is 0 or 1, so at most the first torch gets the flag; that torch carries
                        // a heart one time in six and rare treasure otherwise.
                        amount = (int)System.Math.Round(ActiveSections / 2.0);
                        if (amount > Lights.AvailableCount)
                            amount = Lights.AvailableCount;
                        int random = XNMath.Random.Next(2);
                        for (int i = 0; i < amount; i++)
                        {
                            if (freeWalls.Count <= 0)
                                break;
                            int index = XNMath.Random.Next(freeWalls.Count);
                            Wall w = walls[freeWalls[index]];
                            Light torch = Lights.Get().Item;
                            if (i < random)
                            {
                                torch.InitialiseTorch(w.Position - XNMath.DirectionFromAngle(w.Rotation) * 40,
                                    w.Rotation, this, w.Section, true);
                                if (XNMath.Random.Next(6) == 1)
                                    torch.GivePickup(PickupType.Heart);
                                else
                                    torch.GiveTreasure(TreasureItem.ItemRarity.Rare);
                            }
                            else
                                torch.InitialiseTorch(w.Position - XNMath.DirectionFromAngle(w.Rotation) * 40,
                                    w.Rotation, this, w.Section, false);
                            freeWalls.RemoveAt(index);
                        }
                    }
                }

                #region Gold(blue) key generation

                // Gold keys are hidden only outside mayhem and champion runs, at most six this
                // way, and only from room nextGoldKeyArea on. One carrier kind is picked at random
                // from those present: a random enemy, a random active container, or the first
                // torch in the light pool marked blue.
                if (!mayhem && !player.Champion && (goldKeyCount < 6) && (areaCount >= nextGoldKeyArea))
                {
                    int torchIndex = 0;
                    allocationList.Clear();

                    if (Enemy.AllEnemies.Count > 0)
                        allocationList.Add(0);
                    if (Containers.ActiveCount > 0)
                        allocationList.Add(1);
                    for (int i = 0; i < Lights.ActiveCount; i++)
                    {
                        Light light = Lights.ActiveNodes[i].Item;
                        if ((light.Type == LightType.Torch) && (light.IsBlue))
                        {
                            // torchIndex records only the first matching torch, because the loop
                            // stops there.
                            torchIndex = i;
                            allocationList.Add(2);
                            break;
                        }
                    }
                    if (allocationList.Count > 0)
                    {
                        switch (allocationList[XNMath.Random.Next(allocationList.Count)])
                        {
                            case 0:
                                Enemy.AllEnemies[XNMath.Random.Next(Enemy.AllEnemies.Count)].GivePickup(PickupType.GoldKey);
                                break;
                            case 1:
                                Containers.ActiveNodes[XNMath.Random.Next(Containers.ActiveCount)].Item.GivePickup(PickupType.GoldKey);
                                break;
                            case 2:
                                Lights.ActiveNodes[torchIndex].Item.GivePickup(PickupType.GoldKey);
                                break;
                        }
                        goldKeyCount++;
                        // The next key is due 1 to 4 rooms after the next multiple of five. After
                        // the first key (goldKeyCount 1) it is 5 + Next(1, 5), that is room 6 to
                        // 9; after the third it is room 16 to 19.
                        nextGoldKeyArea = 5 * goldKeyCount + XNMath.Random.Next(1, 5);
                    }
                }

                #endregion
                
                #region Handle Smart exits

                // For key exits, the key goes to the first active container three times in four
                // and to a random enemy otherwise. If the chosen kind has nothing to carry it,
                // problem opens the exit.
                if (exitCriteria == ExitCriteria.Key)
                {
                    int keyHolder = (XNMath.Random.Next(4) == 1) ? 1 : 0;
                    switch (keyHolder)
                    {
                        case 0:
                            problem = true;
                            // The loop only looks at the first active container; problem stays
                            // true when there are none.
                            foreach (var node in Containers.ActiveNodes)
                            {
                                node.Item.GivePickup(PickupType.Key);
                                problem = false;
                                break;
                            }
                            break;
                        case 1:
                            if (Enemy.AllEnemies.Count > 0)
                                Enemy.AllEnemies[XNMath.Random.Next(Enemy.AllEnemies.Count)].GivePickup(PickupType.Key);
                            else
                                problem = true;
                            break;
                    }
                }
                
                #endregion

                // Fallback for criteria that could not be set up: the exit is redrawn open at the
                // usual 57-pixel offset and no criteria remain.
                if (problem)
                {
                    exitCriteria = ExitCriteria.None;
                    ExitOpen = true;
                    exit.Initialise(doorwayOpenTexture);
                    exit.Position = exitWall.Position - XNMath.DirectionFromAngle(exitWall.Rotation) * 57;
                    exit.Rotation = exitWall.Rotation;
                }
        }

        /// <summary>
        /// Fills a Dungeon room. Wood containers go in a half or a quarter of the free sections,
        /// using integer division, so 9 free sections give 4 or 2. From room 5 on it adds up to
        /// four imp pots and one fighter. Wall spikes follow from room 4 on; Next(1) is always 0,
        /// so only the room count decides that roll.
        /// </summary>
        private void PopulateDungeon(List<int> freeSections, List<int> freeWalls)
        {
            int number = XNMath.Random.Next(2) == 1 ? freeSections.Count / 2 : freeSections.Count / 4;
            for (int i = 0; i < number; i++)
            {
                int index = XNMath.Random.Next(freeSections.Count);
                Section s = Sections[freeSections[index]];
                // A section leaves the list only if AddContainers placed something, so when the
                // container pool is empty the section stays free for enemies.
                if (AddContainers(Container.ContainerType.Wood, XNMath.Random.Next(4) + 1, s))
                    freeSections.RemoveAt(index);
            }

            if (areaCount > 4)
            {
                number = 4;
                for (int i = 0; i < number; i++)
                {
                    if ((freeSections.Count <= 0) || (ImpPots.AvailableCount <= 0))
                        break;
                    int index = XNMath.Random.Next(freeSections.Count);
                    Section s = Sections[freeSections[index]];
                    ImpPots.Get().Item.Initialise(this, s);
                    freeSections.RemoveAt(index);
                }

                if (freeSections.Count > 0)
                {
                    // A Fighter three times in four, otherwise a Fighter2; the chosen section is
                    // taken off the list.
                    if (XNMath.Random.Next(4) > 0)
                    {
                        if (Fighters.AvailableCount > 0)
                        {
                            int index = XNMath.Random.Next(freeSections.Count);
                            Section s = Sections[freeSections[index]];
                            Fighters.Get().Item.Initialise(this, s);
                            freeSections.RemoveAt(index);
                        }
                    }
                    else
                    {
                        if (Fighter2s.AvailableCount > 0)
                        {
                            int index = XNMath.Random.Next(freeSections.Count);
                            Section s = Sections[freeSections[index]];
                            Fighter2s.Get().Item.Initialise(this, s);
                            freeSections.RemoveAt(index);
                        }
                    }
                }
            }

            // Wall spikes
            if ((XNMath.Random.Next(1) == 0) && (areaCount > areaIndexChest))
            {
                // Zero to ActiveSections - 1 spike attempts, capped by the three-trap pool. An
                // attempt that lands on a wall whose section is no longer free is skipped but
                // still counts.
                number = XNMath.Random.Next(ActiveSections);
                if (number > SpikesWall.AvailableCount)
                    number = SpikesWall.AvailableCount;
                for (int i = 0; i < number; i++)
                {
                    if (freeWalls.Count <= 0)
                        break;
                    int index = XNMath.Random.Next(freeWalls.Count);
                    Wall w = walls[freeWalls[index]];
                    if (freeSections.Contains(Grid[w.Section.GridPosition.X, w.Section.GridPosition.Y]))
                    {
                        WallSpikes spikes = SpikesWall.Get().Item;
                        spikes.Initialise(this, w.Section, w.Rotation);
                        freeWalls.RemoveAt(index);
                    }
                }
            }
        }

        /// <summary>
        /// Fills a Chambers room with organic containers; optional Fighter, Tank and Fighter2 or
        /// Fighter3, none of which remove their sections; one to three toadstools of two kinds; and
        /// then either wall shooters or wall spikes, with even odds.
        /// </summary>
        private void PopulateChambers(List<int> freeSections, List<int> freeWalls)
        {
            int number = XNMath.Random.Next(2) == 1 ? freeSections.Count / 2 : freeSections.Count / 4;
            for (int i = 0; i < number; i++)
            {
                int index = XNMath.Random.Next(freeSections.Count);
                Section s = Sections[freeSections[index]];
                if (AddContainers(Container.ContainerType.Organic, XNMath.Random.Next(4) + 1, s))
                    freeSections.RemoveAt(index);
            }

            if ((XNMath.Random.Next(2) == 1) && (freeSections.Count > 0))
            {
                if (Fighters.AvailableCount > 0)
                {
                    int index = XNMath.Random.Next(freeSections.Count);
                    Section s = Sections[freeSections[index]];
                    Fighters.Get().Item.Initialise(this, s);
                }
            }
            if ((XNMath.Random.Next(2) == 1) && (freeSections.Count > 0))
            {
                if (Tanks.AvailableCount > 0)
                {
                    int index = XNMath.Random.Next(freeSections.Count);
                    Section s = Sections[freeSections[index]];
                    Tanks.Get().Item.Initialise(this, s);
                }
            }
            if ((XNMath.Random.Next(4) == 1) && (freeSections.Count > 0))
            {
                if (XNMath.Random.Next(2) == 1)
                {
                    if (Fighter2s.AvailableCount > 0)
                    {
                        int index = XNMath.Random.Next(freeSections.Count);
                        Section s = Sections[freeSections[index]];
                        Fighter2s.Get().Item.Initialise(this, s);
                    }
                }
                else
                {
                    if (Fighter3s.AvailableCount > 0)
                    {
                        int index = XNMath.Random.Next(freeSections.Count);
                        Section s = Sections[freeSections[index]];
                        Fighter3s.Get().Item.Initialise(this, s);
                    }
                }
            }

            number = XNMath.Random.Next(3) + 1; // 1 .. 3
            for (int i = 0; i < number; i++)
            {
                if (freeSections.Count <= 0)
                    break;
                int index = XNMath.Random.Next(freeSections.Count);
                Section s = Sections[freeSections[index]];
                // Each toadstool draws one of two kinds and removes its section only when that
                // kind's pool had room.
                int random = XNMath.Random.Next(2);
                switch (random)
                {
                    case 0:
                        if (Toadstools.AvailableCount > 0)
                        {
                            Toadstool enemy = Toadstools.Get().Item;
                            enemy.Initialise(this, s);
                            freeSections.RemoveAt(index);
                        }
                        break;
                    case 1:
                        if (Toadstool2s.AvailableCount > 0)
                        {
                            Toadstool2 enemy = Toadstool2s.Get().Item;
                            enemy.Initialise(this, s);
                            freeSections.RemoveAt(index);
                        }
                        break;
                }
            }

            // Wall shooters
            if (XNMath.Random.Next(2) == 1)
            {
                // Each shooter is mounted on a free wall and given a target section. It prefers
                // the cell one step against the wall's facing when that cell is a section and
                // still free, otherwise the wall's own section if free. If neither qualifies, the
                // wall stays available for later attempts.
                number = XNMath.Random.Next(ActiveSections);
                if (number > WallShooters.AvailableCount)
                    number = WallShooters.AvailableCount;
                for (int i = 0; i < number; i++)
                {
                    if (freeWalls.Count <= 0)
                        break;
                    int index = XNMath.Random.Next(freeWalls.Count);
                    Wall w = walls[freeWalls[index]];
                    Section section = null;
                    Vector2 offset = -XNMath.DirectionFromAngle(w.Rotation);
                    Point p = new Point(w.Section.GridPosition.X + (int)offset.X, w.Section.GridPosition.Y + (int)offset.Y);
                    if ((!IsWall(p.X, p.Y)) && (freeSections.Contains(Grid[p.X, p.Y])))
                        section = Sections[Grid[p.X, p.Y]];
                    if ((section == null) && (freeSections.Contains(Grid[w.Section.GridPosition.X, w.Section.GridPosition.Y])))
                        section = w.Section;
                    if (section != null)
                    {
                        WallShooter shooter = WallShooters.Get().Item;
                        shooter.Initialise(this, w.Section, section, w.Rotation);
                        freeWalls.RemoveAt(index);
                    }
                }
            }
            else
            {
                number = XNMath.Random.Next(ActiveSections);
                if (number > SpikesWall.AvailableCount)
                    number = SpikesWall.AvailableCount;
                for (int i = 0; i < number; i++)
                {
                    if (freeWalls.Count <= 0)
                        break;
                    int index = XNMath.Random.Next(freeWalls.Count);
                    Wall w = walls[freeWalls[index]];
                    if (freeSections.Contains(Grid[w.Section.GridPosition.X, w.Section.GridPosition.Y]))
                    {
                        WallSpikes spikes = SpikesWall.Get().Item;
                        spikes.Initialise(this, w.Section, w.Rotation);
                        freeWalls.RemoveAt(index);
                    }
                }
            }
        }

        /// <summary>
        /// Fills an Underground room with fewer containers (half the free sections only one time in
        /// four, and one or two per section), an optional Fighter and Tank, wall shooters half the
        /// time and at most one toadstool. Random Underground rooms also keep spawning blobs
        /// through Spawn.
        /// </summary>
        private void PopulateUnderground(List<int> freeSections, List<int> freeWalls)
        {
            int number = XNMath.Random.Next(4) == 1 ? freeSections.Count / 2 : freeSections.Count / 4;
            for (int i = 0; i < number; i++)
            {
                int index = XNMath.Random.Next(freeSections.Count);
                Section s = Sections[freeSections[index]];
                if (AddContainers(Container.ContainerType.Organic, XNMath.Random.Next(2) + 1, s))
                    freeSections.RemoveAt(index);
            }

            if ((XNMath.Random.Next(2) == 1) && (freeSections.Count > 0))
            {
                if (Fighters.AvailableCount > 0)
                {
                    int index = XNMath.Random.Next(freeSections.Count);
                    Section s = Sections[freeSections[index]];
                    Fighters.Get().Item.Initialise(this, s);
                }
            }
            if ((XNMath.Random.Next(2) == 1) && (freeSections.Count > 0))
            {
                if (Tanks.AvailableCount > 0)
                {
                    int index = XNMath.Random.Next(freeSections.Count);
                    Section s = Sections[freeSections[index]];
                    Tanks.Get().Item.Initialise(this, s);
                }
            }
            if (XNMath.Random.Next(2) == 1)
            {
                number = XNMath.Random.Next(ActiveSections);
                if (number > WallShooters.AvailableCount)
                    number = WallShooters.AvailableCount;
                for (int i = 0; i < number; i++)
                {
                    if (freeWalls.Count <= 0)
                        break;
                    int index = XNMath.Random.Next(freeWalls.Count);
                    Wall w = walls[freeWalls[index]];
                    Section section = null;
                    Vector2 offset = -XNMath.DirectionFromAngle(w.Rotation);
                    Point p = new Point(w.Section.GridPosition.X + (int)offset.X, w.Section.GridPosition.Y + (int)offset.Y);
                    if ((!IsWall(p.X, p.Y)) && (freeSections.Contains(Grid[p.X, p.Y])))
                        section = Sections[Grid[p.X, p.Y]];
                    if ((section == null) && (freeSections.Contains(Grid[w.Section.GridPosition.X, w.Section.GridPosition.Y])))
                        section = w.Section;
                    if (section != null)
                    {
                        WallShooter shooter = WallShooters.Get().Item;
                        shooter.Initialise(this, w.Section, section, w.Rotation);
                        freeWalls.RemoveAt(index);
                    }
                }
            }
            number = XNMath.Random.Next(2);
            for (int i = 0; i < number; i++)
            {
                if (freeSections.Count > 0)
                {
                    int index = XNMath.Random.Next(freeSections.Count);
                    Section s = Sections[freeSections[index]];
                    // random is fixed at 0, so only the first toadstool kind appears here.
                    int random = 0;
                    switch (random)
                    {
                        case 0:
                            if (Toadstools.AvailableCount > 0)
                            {
                                Toadstool enemy = Toadstools.Get().Item;
                                enemy.Initialise(this, s);
                                freeSections.RemoveAt(index);
                            }
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Fills a Temple room with wood containers and, one time in four, floor spikes. It adds an
        /// optional Fighter, Tank, Firey and Fighter2 or Fighter3, then a batch of mixed enemies,
        /// and wall spikes in rooms other than arenas.
        /// </summary>
        private void PopulateTemple(List<int> freeSections, List<int> freeWalls)
        {
            int number = XNMath.Random.Next(2) == 1 ? freeSections.Count / 2 : freeSections.Count / 4;
            for (int i = 0; i < number; i++)
            {
                int index = XNMath.Random.Next(freeSections.Count);
                Section s = Sections[freeSections[index]];
                if (AddContainers(Container.ContainerType.Wood, XNMath.Random.Next(4) + 1, s))
                    freeSections.RemoveAt(index);
            }

            // Slide spikes
            if (XNMath.Random.Next(4) == 1)
            {
                number = XNMath.Random.Next(2);
                // i <= number runs once or twice, but the floor spike pool holds one, so at most
                // one trap appears.
                for (int i = 0; i <= number; i++)
                {
                    if (freeSections.Count > 0)
                    {
                        int index = XNMath.Random.Next(freeSections.Count);
                        Section s = Sections[freeSections[index]];
                        if (SpikesFloor.AvailableCount > 0)
                        {
                            FloorSpikes spikes = SpikesFloor.Get().Item;
                            spikes.Initialise(this, s);
                            freeSections.RemoveAt(index);
                        }
                    }
                }
            }

            if ((XNMath.Random.Next(2) == 1) && (freeSections.Count > 0))
            {
                if (Fighters.AvailableCount > 0)
                {
                    int index = XNMath.Random.Next(freeSections.Count);
                    Section s = Sections[freeSections[index]];
                    Fighters.Get().Item.Initialise(this, s);
                }
            }
            if ((XNMath.Random.Next(2) == 1) && (freeSections.Count > 0))
            {
                if (Tanks.AvailableCount > 0)
                {
                    int index = XNMath.Random.Next(freeSections.Count);
                    Section s = Sections[freeSections[index]];
                    Tanks.Get().Item.Initialise(this, s);
                }
            }
            if ((XNMath.Random.Next(4) == 1) && (freeSections.Count > 0))
            {
                if (Fireys.AvailableCount > 0)
                {
                    int index = XNMath.Random.Next(freeSections.Count);
                    Section s = Sections[freeSections[index]];
                    Fireys.Get().Item.Initialise(this, s);
                }
            }
            if ((XNMath.Random.Next(4) == 1) && (freeSections.Count > 0))
            {
                if (XNMath.Random.Next(2) == 1)
                {
                    if (Fighter2s.AvailableCount > 0)
                    {
                        int index = XNMath.Random.Next(freeSections.Count);
                        Section s = Sections[freeSections[index]];
                        Fighter2s.Get().Item.Initialise(this, s);
                    }
                }
                else
                {
                    if (Fighter3s.AvailableCount > 0)
                    {
                        int index = XNMath.Random.Next(freeSections.Count);
                        Section s = Sections[freeSections[index]];
                        Fighter3s.Get().Item.Initialise(this, s);
                    }
                }
            }

            // Between half and one less than the free sections: 7 free sections give Next(3, 7),
            // so 3 to 6 attempts. Each attempt draws one of four outcomes, and outcome 3 places
            // nothing. Sections are not removed, so enemies may share them.
            number = XNMath.Random.Next(freeSections.Count / 2, freeSections.Count);
            for (int i = 0; i < number; i++)
            {
                if (freeSections.Count <= 0)
                    break;
                int index = XNMath.Random.Next(freeSections.Count);
                Section s = Sections[freeSections[index]];
                int random = XNMath.Random.Next(4);
                switch (random)
                {
                    case 0:
                        if (ImpPots.AvailableCount > 0)
                        {
                            ImpPot enemy = ImpPots.Get().Item;
                            enemy.Initialise(this, s);
                        }
                        break;
                    case 1:
                        if (Cubes.AvailableCount > 0)
                        {
                            Cube enemy = Cubes.Get().Item;
                            enemy.Initialise(this, s);
                        }
                        break;
                    case 2:
                        if (EvilChests.AvailableCount > 0)
                        {
                            EvilChest enemy = EvilChests.Get().Item;
                            enemy.Initialise(this, s);
                        }
                        break;
                }
            }

            // Next(1) is always 0, so wall spikes depend only on the room not being an arena.
            if ((XNMath.Random.Next(1) == 0) && (Type != AreaType.Arena))
            {
                number = XNMath.Random.Next(ActiveSections);
                if (number > SpikesWall.AvailableCount)
                    number = SpikesWall.AvailableCount;
                for (int i = 0; i < number; i++)
                {
                    if (freeWalls.Count <= 0)
                        break;
                    int index = XNMath.Random.Next(freeWalls.Count);
                    Wall w = walls[freeWalls[index]];
                    if (freeSections.Contains(Grid[w.Section.GridPosition.X, w.Section.GridPosition.Y]))
                    {
                        WallSpikes spikes = SpikesWall.Get().Item;
                        spikes.Initialise(this, w.Section, w.Rotation);
                        freeWalls.RemoveAt(index);
                    }
                }
            }
        }

        /// <summary>
        /// Fills an Infested room with organic containers; an optional Fighter and Tank; up to nine
        /// Zombie2s and at most one Zombie or Zombie3, none of which remove their sections; and
        /// wall shooters half the time.
        /// </summary>
        private void PopulateInfested(List<int> freeSections, List<int> freeWalls)
        {
            int number = XNMath.Random.Next(2) == 1 ? freeSections.Count / 2 : freeSections.Count / 4;
            for (int i = 0; i < number; i++)
            {
                int index = XNMath.Random.Next(freeSections.Count);
                Section s = Sections[freeSections[index]];
                if (AddContainers(Container.ContainerType.Organic, XNMath.Random.Next(4) + 1, s))
                    freeSections.RemoveAt(index);
            }

            if ((XNMath.Random.Next(2) == 1) && (freeSections.Count > 0))
            {
                if (Fighters.AvailableCount > 0)
                {
                    int index = XNMath.Random.Next(freeSections.Count);
                    Section s = Sections[freeSections[index]];
                    Fighters.Get().Item.Initialise(this, s);
                }
            }
            if ((XNMath.Random.Next(2) == 1) && (freeSections.Count > 0))
            {
                if (Tanks.AvailableCount > 0)
                {
                    int index = XNMath.Random.Next(freeSections.Count);
                    Section s = Sections[freeSections[index]];
                    Tanks.Get().Item.Initialise(this, s);
                }
            }
            // Next(10) gives 0 to 9 Zombie2 attempts, each limited by the 20-slot pool.
            number = XNMath.Random.Next(10);
            for (int i = 0; i < number; i++)
            {
                if (freeSections.Count > 0)
                {
                    int index = XNMath.Random.Next(freeSections.Count);
                    Section s = Sections[freeSections[index]];
                    if (Zombie2s.AvailableCount > 0)
                    {
                        Zombie2 enemy = Zombie2s.Get().Item;
                        enemy.Initialise(this, s);
                    }
                }
            }
            // Zero or one attempt, split evenly between Zombie and Zombie3.
            number = XNMath.Random.Next(2);
            for (int i = 0; i < number; i++)
            {
                if (freeSections.Count > 0)
                {
                    int index = XNMath.Random.Next(freeSections.Count);
                    Section s = Sections[freeSections[index]];
                    int random = XNMath.Random.Next(2);
                    switch (random)
                    {
                        case 0:
                            if (Zombies.AvailableCount > 0)
                            {
                                Zombie enemy = Zombies.Get().Item;
                                enemy.Initialise(this, s);
                            }
                            break;
                        case 1:
                            if (Zombie3s.AvailableCount > 0)
                            {
                                Zombie3 enemy = Zombie3s.Get().Item;
                                enemy.Initialise(this, s);
                            }
                            break;
                    }
                }
            }
            if (XNMath.Random.Next(2) == 1)
            {
                number = XNMath.Random.Next(ActiveSections);
                if (number > WallShooters.AvailableCount)
                    number = WallShooters.AvailableCount;
                for (int i = 0; i < number; i++)
                {
                    if (freeWalls.Count <= 0)
                        break;
                    int index = XNMath.Random.Next(freeWalls.Count);
                    Wall w = walls[freeWalls[index]];
                    Section section = null;
                    Vector2 offset = -XNMath.DirectionFromAngle(w.Rotation);
                    Point p = new Point(w.Section.GridPosition.X + (int)offset.X, w.Section.GridPosition.Y + (int)offset.Y);
                    if ((!IsWall(p.X, p.Y)) && (freeSections.Contains(Grid[p.X, p.Y])))
                        section = Sections[Grid[p.X, p.Y]];
                    if ((section == null) && (freeSections.Contains(Grid[w.Section.GridPosition.X, w.Section.GridPosition.Y])))
                        section = w.Section;
                    if (section != null)
                    {
                        WallShooter shooter = WallShooters.Get().Item;
                        shooter.Initialise(this, w.Section, section, w.Rotation);
                        freeWalls.RemoveAt(index);
                    }
                }
            }
        }

        /// <summary>
        /// Places containers only, one to four per section, until the container pool runs low or no
        /// sections remain. The loop bound is re-read on each pass while the pool shrinks. Every
        /// visited section is removed, so GetFreeSection later picks mayhem spawn points among
        /// sections without containers.
        /// </summary>
        private void PopulateMayhem(List<int> freeSections, List<int> freeWalls)
        {
            for (int i = 0; i < Containers.AvailableCount; i++)
            {
                if (freeSections.Count <= 0)
                    break;
                int index = XNMath.Random.Next(freeSections.Count);
                Section s = Sections[freeSections[index]];

                AddContainers(Container.ContainerType.Wood, XNMath.Random.Next(4) + 1, s);
                freeSections.RemoveAt(index);
            }
        }

        #endregion

        /// <summary>
        /// Moves a point by direction * amount and keeps it inside the room. When the point crosses
        /// a section edge, it either moves into the neighbouring section or, if that cell is a
        /// wall, is clamped to the edge with that component of direction reversed. Vertical edges
        /// are handled first, and the horizontal test uses the possibly updated section. For
        /// example, if Y ends up less than section.Top and the cell above is solid, Y becomes Top
        /// and direction.Y flips sign.
        /// </summary>
        public void Move(ref Section section, ref Vector2 position, ref Vector2 direction, float amount)
        {
            position += direction * amount;
            if (position.Y < section.Top)
            {
                if (IsWall(section.GridPosition.X, section.GridPosition.Y - 1))
                {
                    position = new Vector2(position.X, section.Top);
                    direction.Y = -direction.Y;
                }
                else
                    section = Sections[Grid[section.GridPosition.X, section.GridPosition.Y - 1]];
            }
            else if (position.Y > section.Bottom)
            {
                if (IsWall(section.GridPosition.X, section.GridPosition.Y + 1))
                {
                    position = new Vector2(position.X, section.Bottom);
                    direction.Y = -direction.Y;
                }
                else
                    section = Sections[Grid[section.GridPosition.X, section.GridPosition.Y + 1]];
            }
            if (position.X < section.Left)
            {
                if (IsWall(section.GridPosition.X - 1, section.GridPosition.Y))
                {
                    position = new Vector2(section.Left, position.Y);
                    direction.X = -direction.X;
                }
                else
                    section = Sections[Grid[section.GridPosition.X - 1, section.GridPosition.Y]];
            }
            else if (position.X > section.Right)
            {
                if (IsWall(section.GridPosition.X + 1, section.GridPosition.Y))
                {
                    position = new Vector2(section.Right, position.Y);
                    direction.X = -direction.X;
                }
                else
                    section = Sections[Grid[section.GridPosition.X + 1, section.GridPosition.Y]];
            }
        }

        /// <summary>
        /// Maps a wall rotation in radians to a side by truncating it to int: 0 is Up, about 1.57
        /// (pi/2) truncates to 1 for Right, about 3.14 (pi) to 3 for Down, and about -1.57 to -1
        /// for Left. Every other value returns Up.
        /// </summary>
        private Direction DirectionFromRotation(float rotation)
        {
            switch ((int)rotation)
            {
                case 0:
                    return Direction.Up;
                case 1:
                    return Direction.Right;
                case 3:
                    return Direction.Down;
                case -1:
                    return Direction.Left;
                default:
                    return Direction.Up;
            }
        }

        /// <summary>
        /// True for any cell off the grid or holding a negative value, so callers can probe the
        /// neighbours of edge cells without bounds checks.
        /// </summary>
        public bool IsWall(int x, int y)
        {
            if ((x >= 0) && (y >= 0) && (x <= Grid.GetLength(0) - 1) && (y <= Grid.GetLength(1) - 1))
            {
                if (Grid[x, y] < 0)
                    return true;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Unlike IsWall, true only for cells holding -2 and false off the grid, so it tells that
        /// marker apart from plain empty cells (-1).
        /// </summary>
        public bool IsWallActual(int x, int y)
        {
            if ((x >= 0) && (y >= 0) && (x <= Grid.GetLength(0) - 1) && (y <= Grid.GetLength(1) - 1))
            {
                if (Grid[x, y] == -2)
                    return true;
                return false;
            }
            return false;
        }

        /// <summary>
        /// Plays a one-shot 33 by 21 impact animation at the projectile's position and rotation.
        /// When all 50 are in use the impact is dropped, and Draw returns each one once its
        /// animation finishes.
        /// </summary>
        public void AddWallImpact(Projectile p)
        {
            if (wallImpacts.AvailableCount > 0)
            {
                XNAnimatedSprite impact = wallImpacts.Get().Item;
                impact.Initialise();
                impact.CurrentAnimation.Initialise(p.ImpactTexture, new Vector2(33, 21), "", 0.05f, XNAnimationFrameDirection.RIGHT, false);
                impact.Position = p.Position;
                impact.Rotation = p.Rotation;
            }
        }

        /// <summary>
        /// Places a randomly rotated floor mark. When the 50-slot pool is full, the first active
        /// mark is moved here instead, so the number of marks never exceeds 50.
        /// </summary>
        public void AddFloorImpact(Vector2 position)
        {
            if (floorImpacts.AvailableCount > 0)
            {
                XNSprite impact = floorImpacts.Get().Item;
                impact.Initialise(floorImpactTextures[XNMath.Random.Next(floorImpactTextures.Count)]);
                impact.Position = position;
                impact.Rotation = XNMath.RandomBetween(0f, MathHelper.TwoPi);
            }
            else
            {
                XNSprite impact = floorImpacts.ActiveNodes[0].Item;
                impact.Position = position;
                impact.Rotation = XNMath.RandomBetween(0f, MathHelper.TwoPi);
            }
        }

        /// <summary>
        /// Opens the exit only when its criteria are met and it is still closed. The exit sprite is
        /// reset to the open texture at the usual offset and the door sound plays. With lookAt, the
        /// area camera jumps to the exit section at the player's zoom for one second, with
        /// cinematic bars. Without it, a player lacking all drops gets the door shut again at once
        /// through CloseExit.
        /// </summary>
        public void OpenExit(bool lookAt)
        {
            if (exitCriteria == ExitCriteria.Key)
                XNSpriteBase.Initialise();
            if ((exitCriteriaMet) && (!ExitOpen))
            {
                exit.Initialise(doorwayOpenTexture);
                exit.Position = exitWall.Position - XNMath.DirectionFromAngle(exitWall.Rotation) * 57;
                exit.Rotation = exitWall.Rotation;
                ExitOpen = true;
                doorOpenSound.Play(0.6f, 0f, 0f);
                if (lookAt)
                {
                    camera.Position = ExitSection.Position;
                    camera.Zoom = player.Camera.Zoom;
                    lookAtPoint = true;
                    lookAtTime = TimeSpan.FromSeconds(1);
                    GameplayScreen.Instance.ShowCinematicBars();
                }
                else
                {
                    if (!player.HasAllPlayerDrops)
                        CloseExit();
                }
            }
        }

        /// <summary>
        /// Switches the exit to the closed texture at the same offset, clears ExitOpen, plays the
        /// slam and shakes the player's screen for 100 ms. exitCriteriaMet is left as it is, so a
        /// later OpenExit can reopen the door.
        /// </summary>
        public void CloseExit()
        {
            exit.Initialise(doorwayClosedTexture);
            exit.Position = exitWall.Position - XNMath.DirectionFromAngle(exitWall.Rotation) * 57;
            exit.Rotation = exitWall.Rotation;
            ExitOpen = false;
            doorCloseSound.Play();
            GameplayScreen.Instance.Shake(player.PlayerIndex, 10, TimeSpan.FromMilliseconds(100));
        }

        /// <summary>
        /// Adds amount directly to the score held by the player's chest.
        /// </summary>
        private void AddScore(int amount, Vector2 position)
        {
            player.Chest.Score += amount;
        }

        #region Spawning

        /// <summary>
        /// Timed spawning. Outside mayhem, only Random rooms in the Underground spawn. Every
        /// second, or every 0.2 seconds while the player is poisoned, a blob or a blob2 appears in
        /// a random free section outside the player's own, but only while the pool keeps more than
        /// 10 blobs or 8 blob2s in reserve. In mayhem, enemies spawn on a level-dependent interval,
        /// and destroyed containers and torches return one at a time.
        /// </summary>
        private void Spawn(TimeSpan elapsed)
        {
            if (!mayhem)
            {
                if ((Type == AreaType.Random) && (Environment == AreaEnvironment.Underground))
                {
                    float time = player.Effects.Poison ? 0.2f : 1f;
                    spawnEnemyTime += elapsed;
                    if (spawnEnemyTime.TotalSeconds > time)
                    {
                        Section section = GetFreeSection();
                        if (section != null)
                        {
                            int random = XNMath.Random.Next(2);
                            switch (random)
                            {
                                case 0:
                                    if (Blobs.AvailableCount > 10)
                                        Blobs.Get().Item.Initialise(this, section, false, XNMath.Random.Next(3) == 1);
                                    break;
                                case 1:
                                    if (Blob2s.AvailableCount > 8)
                                        Blob2s.Get().Item.Initialise(this, section);
                                    break;
                            }
                            // The timer restarts only once a section has been found, so without
                            // one the next call tries again at once.
                            spawnEnemyTime = TimeSpan.Zero;
                        }
                    }
                }
            }
            else
            {
                spawnEnemyTime += elapsed;
                // The interval is 1 - 0.1 * MayhemLevel seconds: 0.7 seconds at level 3, and from
                // level 10 on a spawn happens on every call.
                if (spawnEnemyTime.TotalSeconds > (1f - MayhemLevel * 0.1f))
                {
                    // Imp pots
                    if (ImpPots.AvailableCount > 0)
                        ImpPots.Get().Item.Initialise(this, GetFreeSection());
                    else
                    {
                        // With the pool exhausted, the first finished imp pot is reinitialised.
                        // With none finished nothing spawns this round, but the timer still resets
                        // below.
                        foreach (var node in ImpPots.AllNodes)
                        {
                            if (node.Item.Finished)
                            {
                                node.Item.Initialise(this, GetFreeSection());
                                break;
                            }
                        }
                    }
                    
                    // Blobs
                    if (MayhemLevel >= 2)
                    {
                        if (Blobs.AvailableCount > 0)
                            Blobs.Get().Item.Initialise(this, GetFreeSection(), false, XNMath.Random.Next(3) == 1);
                        else
                        {
                            foreach (var node in Blobs.AllNodes)
                            {
                                if (node.Item.Finished)
                                {
                                    node.Item.Initialise(this, GetFreeSection(), false, XNMath.Random.Next(3) == 1);
                                    break;
                                }
                            }
                        }
                    }

                    // Blob2s
                    if (MayhemLevel >= 4)
                    {
                        if (Blob2s.AvailableCount > 0)
                            Blob2s.Get().Item.Initialise(this, GetFreeSection());
                        else
                        {
                            foreach (var node in Blob2s.AllNodes)
                            {
                                if (node.Item.Finished)
                                {
                                    node.Item.Initialise(this, GetFreeSection());
                                    break;
                                }
                            }
                        }
                    }

                    spawnEnemyTime = TimeSpan.Zero;
                }

                // Restore containers
                spawnContainerTime += elapsed;
                // spawnContainerTime resets only when a destroyed container was found. Once past
                // five seconds, the next container to be destroyed is restored on the following
                // call, with a flash.
                if (spawnContainerTime.TotalSeconds > 5)
                {
                    foreach (var node in Containers.ActiveNodes)
                    {
                        if (node.Item.State == Container.ContainerState.Destroyed)
                        {
                            node.Item.Reset();
                            AddFlash(node.Item.Position, node.Item.Scale, Color.White);
                            spawnContainerTime = TimeSpan.Zero;
                            break;
                        }
                    }
                }

                // Restore lights
                spawnLightTime += elapsed;
                // Destroyed torches come back the same way, reinitialised in place without the
                // flag and with a flash.
                if (spawnLightTime.TotalSeconds > 5)
                {
                    foreach (var node in Lights.ActiveNodes)
                    {
                        if (node.Item.Destroyed)
                        {
                            node.Item.InitialiseTorch(node.Item.Position, node.Item.Rotation, this, node.Item.Section, false);
                            AddFlash(node.Item.Position, node.Item.Scale, Color.White);
                            spawnLightTime = TimeSpan.Zero;
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Creates a wild chest and moves it to the player chest's current position, overriding the
        /// placement from section s. It also adds five Imp2s in imp2sSection, reusing finished
        /// Imp2s when the pool is full.
        /// </summary>
        public void SpawnCompanionChest(Section s, Section imp2sSection)
        {
            if (WildChest.AvailableCount > 0)
            {
                WildChest enemy = WildChest.Get().Item;
                enemy.Initialise(this, s);
                enemy.Position = player.Chest.Position;
            }
            for (int i = 0; i < 5; i++)
            {
                if (Imp2s.AvailableCount > 0)
                {
                    Imp2 imp = Imp2s.Get().Item;
                    imp.Initialise(this, imp2sSection);
                }
                else
                {
                    foreach (var node in Imp2s.AllNodes)
                    {
                        if (node.Item.Finished)
                        {
                            node.Item.Initialise(this, imp2sSection);
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Uses a free pooled imp if there is one, otherwise reinitialises the first finished imp.
        /// If every imp is active and unfinished, nothing spawns.
        /// </summary>
        public void SpawnImp(Section s)
        {
            if (Imps.AvailableCount > 0)
            {
                Imp enemy = Imps.Get().Item;
                enemy.Initialise(this, s);
                return;
            }
            foreach (var node in Imps.AllNodes)
            {
                if (node.Item.Finished)
                {
                    node.Item.Initialise(this, s);
                    return;
                }
            }
        }

        /// <summary>
        /// Responds with a random entity in s: a companion chest (which also stops the player's
        /// chest following), a spinning blade, or a Professor Gold. Mayhem always chooses Professor
        /// Gold. Next(3) gives only 0 to 2, so the default branch is not reached from here.
        /// </summary>
        public void SpawnContainerEntity(Section s)
        {
            int random = mayhem ? 2 : XNMath.Random.Next(3);
            switch (random)
            {
                default:
                    return;
                case 0:
                    Player.PlayerOne.ChestIsFollowing = false;
                    SpawnCompanionChest(player.Section, s);
                    break;
                case 1:
                    if (SpinningBlades.AvailableCount > 0)
                    {
                        SpinningBlade spinningBlade = SpinningBlades.Get().Item;
                        spinningBlade.Initialise(this, s);
                        return;
                    }
                    break;
                case 2:
                    if (ProfessorGolds.AvailableCount > 0)
                    {
                        ProfessorGold professorGold = ProfessorGolds.Get().Item;
                        professorGold.Initialise(this, s);
                        return;
                    }
                    foreach (var node in ProfessorGolds.AllNodes)
                    {
                        if (node.Item.Finished)
                        {
                            node.Item.Initialise(this, s);
                            return;
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Spawns amount blobs in s, each with a flash, reusing finished blobs when the pool is
        /// full. Blobs created here pass true as the third argument, where Spawn passes false.
        /// </summary>
        public void SpawnBlobs(Section s, int amount)
        {
            for (int i = 0; i < amount; i++)
            {
                if (Blobs.AvailableCount > 0)
                {
                    Blob blob = Blobs.Get().Item;
                    blob.Initialise(this, s, true, XNMath.Random.Next(3) == 1);
                    AddFlash(blob.Position, Vector2.One, Color.White);
                }
                else
                {
                    foreach (var node in Blobs.AllNodes)
                    {
                        if (node.Item.Finished)
                        {
                            node.Item.Initialise(this, s, true, XNMath.Random.Next(3) == 1);
                            AddFlash(node.Item.Position, Vector2.One, Color.White);
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Each Blob4 goes to a separately drawn free section outside the player's own. Attempts
        /// stop adding once the six-slot pool or the free sections run out.
        /// </summary>
        public void SpawnBlob4s(int amount)
        {
            for (int i = 0; i < amount; i++)
            {
                Section s = GetFreeSection();
                if ((s != null) && (Blob4s.AvailableCount > 0))
                {
                    Blob4 blob = Blob4s.Get().Item;
                    blob.Initialise(this, s);
                }
            }
        }

        public void SpawnZombie2s(Section s, int amount)
        {
            for (int i = 0; i < amount; i++)
            {
                if (Zombie2s.AvailableCount > 0)
                {
                    Zombie2 zombie2 = Zombie2s.Get().Item;
                    zombie2.Initialise(this, s);
                }
                else
                {
                    foreach (var node in Zombie2s.AllNodes)
                    {
                        if (node.Item.Finished)
                        {
                            node.Item.Initialise(this, s);
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Spawns up to three mages once per room, each in a random free section with a flash. The
        /// flag is set once the first section is found, so even a partial wave blocks later calls
        /// until Populate clears it.
        /// </summary>
        public void SpawnMages()
        {
            if (!spawnedMages)
            {
                for (int i = 0; i < 3; i++)
                {
                    Section s = GetFreeSection();
                    if (s == null)
                        break;
                    if (Mages.AvailableCount > 0)
                    {
                        Mage mage = Mages.Get().Item;
                        mage.Initialise(this, s);
                        AddFlash(mage.Position, mage.Scale, Color.White);
                    }
                    else
                    {
                        foreach (var node in Mages.AllNodes)
                        {
                            if (node.Item.Finished)
                            {
                                node.Item.Initialise(this, s);
                                AddFlash(node.Item.Position, node.Item.Scale, Color.White);
                                break;
                            }
                        }
                    }
                    spawnedMages = true;
                }
            }
        }

        /// <summary>
        /// The request is dropped when all three wisp slots are in use.
        /// </summary>
        public void SpawnWisp(Wisp.WispType type, Vector2 position, Section s)
        {
            if (Wisps.AvailableCount > 0)
            {
                Wisp wisp = Wisps.Get().Item;
                wisp.Initialise(type, position, this, s);
            }
        }

        /// <summary>
        /// Returns a random section from the freeSections list left by Populate, excluding the
        /// player's section, or null when that leaves none. The player's index is removed only for
        /// the draw and then appended back, so the list's order may change but its contents do not.
        /// </summary>
        public Section GetFreeSection()
        {
            int sectionIndex = Grid[player.Section.GridPosition.X, player.Section.GridPosition.Y];
            bool removed = freeSections.Remove(sectionIndex);
            Section section = null;
            if (freeSections.Count > 0)
            {
                int index = XNMath.Random.Next(freeSections.Count);
                section = Sections[freeSections[index]];
            }
            if (removed)
                freeSections.Add(sectionIndex);
            return section;
        }

        /// <summary>
        /// Like GetFreeSection, but works on a copy and also excludes the eight cells around the
        /// player, so the result is at least two cells away in each direction that counts. IsWall
        /// guards each neighbour, so empty or off-grid cells are never looked up.
        /// </summary>
        public Section GetFreeSectionFar()
        {
            freeList.Clear();
            freeList.AddRange(freeSections);

            Point gridPosition = new Point(player.Section.GridPosition.X, player.Section.GridPosition.Y);
            int centreIndex = Grid[gridPosition.X, gridPosition.Y];
            freeList.Remove(centreIndex);
            if (!IsWall(gridPosition.X - 1, gridPosition.Y))
                freeList.Remove(Grid[gridPosition.X - 1, gridPosition.Y]);
            if (!IsWall(gridPosition.X - 1, gridPosition.Y - 1))
                freeList.Remove(Grid[gridPosition.X - 1, gridPosition.Y - 1]);
            if (!IsWall(gridPosition.X, gridPosition.Y - 1))
                freeList.Remove(Grid[gridPosition.X, gridPosition.Y - 1]);
            if (!IsWall(gridPosition.X + 1, gridPosition.Y - 1))
                freeList.Remove(Grid[gridPosition.X + 1, gridPosition.Y - 1]);
            if (!IsWall(gridPosition.X + 1, gridPosition.Y))
                freeList.Remove(Grid[gridPosition.X + 1, gridPosition.Y]);
            if (!IsWall(gridPosition.X + 1, gridPosition.Y + 1))
                freeList.Remove(Grid[gridPosition.X + 1, gridPosition.Y + 1]);
            if (!IsWall(gridPosition.X, gridPosition.Y + 1))
                freeList.Remove(Grid[gridPosition.X, gridPosition.Y + 1]);
            if (!IsWall(gridPosition.X - 1, gridPosition.Y + 1))
                freeList.Remove(Grid[gridPosition.X - 1, gridPosition.Y + 1]);
            if (freeList.Count > 0)
                return Sections[freeList[XNMath.Random.Next(freeList.Count)]];
            return null;
        }

        #endregion

        /// <summary>
        /// Places up to amount containers in one section and returns false only when the pool had
        /// none left. A single container sits at the section centre. Several containers each take a
        /// different corner offset, and the callers pass at most four. Explosives may replace the
        /// requested type at random: at most one per room in Chambers and Underground, up to three
        /// per room in Temple and Infested, and none in Dungeon.
        /// </summary>
        private bool AddContainers(Container.ContainerType type, int amount, Section section)
        {
            Container.ContainerType containerType = type;
            bool explosiveAdded = false;
            int energy = mayhem ? 6 : 9;

            sectionOffsets.Clear();
            if (type == Container.ContainerType.Wood)
            {
                // Next's upper bound is exclusive, so each offset component lies in -45..-36 or
                // 35..44, a jittered corner of the section.
                sectionOffsets.Add(new Vector2(XNMath.Random.Next(-45, -35), XNMath.Random.Next(-45, -35)));
                sectionOffsets.Add(new Vector2(XNMath.Random.Next(35, 45), XNMath.Random.Next(-45, -35)));
                sectionOffsets.Add(new Vector2(XNMath.Random.Next(-45, -35), XNMath.Random.Next(35, 45)));
                sectionOffsets.Add(new Vector2(XNMath.Random.Next(35, 45), XNMath.Random.Next(35, 45)));
            }
            else if (type == Container.ContainerType.Explosive)
            {
                sectionOffsets.Add(new Vector2(XNMath.Random.Next(-45, -35), XNMath.Random.Next(-45, -35)));
                sectionOffsets.Add(new Vector2(XNMath.Random.Next(35, 45), XNMath.Random.Next(-45, -35)));
                sectionOffsets.Add(new Vector2(XNMath.Random.Next(-45, -35), XNMath.Random.Next(35, 45)));
                sectionOffsets.Add(new Vector2(XNMath.Random.Next(35, 45), XNMath.Random.Next(35, 45)));
            }
            else
            {
                sectionOffsets.Add(new Vector2(XNMath.Random.Next(-45, -35), XNMath.Random.Next(-45, -35)));
                sectionOffsets.Add(new Vector2(XNMath.Random.Next(35, 45), XNMath.Random.Next(-45, -35)));
                sectionOffsets.Add(new Vector2(XNMath.Random.Next(-45, -35), XNMath.Random.Next(35, 45)));
                sectionOffsets.Add(new Vector2(XNMath.Random.Next(35, 45), XNMath.Random.Next(35, 45)));
            }
            // Clamped to what the pool can still supply.
            if (amount > Containers.AvailableCount)
                amount = Containers.AvailableCount;
            if (amount == 1)
            {
                if (XNMath.Random.Next(2) == 1)
                {
                    if ((Environment == AreaEnvironment.Chambers) || (Environment == AreaEnvironment.Underground))
                    {
                        // With several containers in Temple or Infested, explosiveAdded further
                        // limits a single call to one explosive.
                        if (explosiveContainerCount == 0)
                        {
                            containerType = Container.ContainerType.Explosive;
                            explosiveContainerCount++;
                        }
                    }
                    else if ((Environment == AreaEnvironment.Temple) || (Environment == AreaEnvironment.Infested))
                    {
                        if (explosiveContainerCount < 3)
                        {
                            containerType = Container.ContainerType.Explosive;
                            explosiveContainerCount++;
                        }
                    }
                }
                Container container = Containers.Get().Item;
                container.Initialise(containerType, energy, this, section, new Vector2(0f));
                // Outside mayhem, non-explosive containers start damaged one time in five, at
                // stage 0 to 2, and carry a heart one time in twenty. Mayhem containers also get
                // energy 6 instead of 9.
                if ((containerType != Container.ContainerType.Explosive) && (!mayhem) && (XNMath.Random.Next(5) == 1))
                {
                    container.SetDamageStage(XNMath.Random.Next(3));
                }
                if ((XNMath.Random.Next(20) == 1) && (!mayhem) && (containerType != Container.ContainerType.Explosive))
                    container.GivePickup(PickupType.Heart);
                return true;
            }
            if (amount > 0)
            {
                for (int i = 0; i < amount; i++)
                {
                    if (XNMath.Random.Next(2) == 1)
                    {
                        if ((Environment == AreaEnvironment.Chambers) || (Environment == AreaEnvironment.Underground))
                        {
                            if (explosiveContainerCount == 0)
                            {
                                containerType = Container.ContainerType.Explosive;
                                explosiveContainerCount++;
                            }
                        }
                        else if ((Environment == AreaEnvironment.Temple) || (Environment == AreaEnvironment.Infested))
                        {
                            if ((explosiveContainerCount < 3) && (!explosiveAdded))
                            {
                                containerType = Container.ContainerType.Explosive;
                                explosiveContainerCount++;
                                explosiveAdded = true;
                            }
                        }
                    }
                    int offsetIndex = XNMath.Random.Next(sectionOffsets.Count);
                    Container container = Containers.Get().Item;
                    container.Initialise(containerType, energy, this, section, sectionOffsets[offsetIndex]);
                    sectionOffsets.RemoveAt(offsetIndex);
                    if ((containerType != Container.ContainerType.Explosive) && (!mayhem) && (XNMath.Random.Next(5) == 1))
                    {
                        container.SetDamageStage(XNMath.Random.Next(3));
                    }
                    if ((XNMath.Random.Next(20) == 1) && (!mayhem) && (containerType != Container.ContainerType.Explosive))
                        container.GivePickup(PickupType.Heart);
                    // Restores the requested type so that an explosive choice does not carry over
                    // to the next container.
                    containerType = type;
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Plays a one-shot 51 by 122 flash animation at twice the given scale, with the flash
        /// sound positioned relative to the current Camera. When all 100 flashes are active, both
        /// the flash and its sound are skipped.
        /// </summary>
        public void AddFlash(Vector2 position, Vector2 scale, Color colour)
        {
            if (flashs.AvailableCount > 0)
            {
                XNAnimatedSprite flash = flashs.Get().Item;
                flash.Initialise();
                flash.CurrentAnimation.Initialise(flashTexture, new Vector2(51, 122), "", 0.05f, XNAnimationFrameDirection.RIGHT, false);
                flash.Position = position;
                flash.Scale = scale * 2;
                flash.Colour = colour;
                XNSound.Play(flashSound, 1f, 0f, position, Camera.Position);
            }
        }

        /// <summary>
        /// Passes input to the player only when no transition or exit look-at is running and the
        /// player is not inactive.
        /// </summary>
        public void HandleInput(XNInput input)
        {
            if ((!TransitionIn) && (!TransitionOut) && (!lookAtPoint) && (player.State != Player.PlayerState.Inactive))
                player.HandleInput(input);
        }

        public void DrawTransitionMask(SpriteBatch batch)
        {
            transitionMask.Draw(batch);
        }

        /// <summary>
        /// Draws the frame's light masks. Lit rooms add every light's mask, the in-chest mask in
        /// mayhem and the following-chest cone. Unlit rooms add, in this order of priority, the
        /// in-chest glow, the following-chest cone, or in the chest room a cone from the wild chest
        /// toward the player. Fires, containers, enemies and the player always add theirs.
        /// </summary>
        public void DrawLightMasks(SpriteBatch batch)
        {
            if (IsLit)
            {
                foreach (var node in Lights.ActiveNodes)
                    node.Item.DrawMask(batch);
                if (mayhem)
                {
                    inChestLightMask.Position = player.Chest.Position;
                    inChestLightMask.Draw(batch);
                }
                if (player.ChestIsFollowing)
                {
                    chestLightMask.Position = player.Chest.Position;
                    chestLightMask.Rotation = XNMath.AngleFromDirection(XNMath.GetDirection(player.Chest.Position, player.Position));
                    chestLightMask.Draw(batch);
                }
            }
            else if (player.InChest)
            {
                inChestLightMask.Position = player.Chest.Position;
                inChestLightMask.Draw(batch);
            }
            else if (player.ChestIsFollowing)
            {
                chestLightMask.Position = player.Chest.Position;
                chestLightMask.Rotation = XNMath.AngleFromDirection(XNMath.GetDirection(player.Chest.Position, player.Position));
                chestLightMask.Draw(batch);
            }
            else if (Type == AreaType.Chest)
            {
                // Uses the first active wild chest, the one Populate placed in the chest room's
                // middle section.
                WildChest wildChest = WildChest.ActiveNodes[0].Item;
                chestLightMask.Position = wildChest.Position;
                chestLightMask.Rotation = XNMath.AngleFromDirection(XNMath.GetDirection(wildChest.Position, player.Position));
                chestLightMask.Draw(batch);
            }
            Fires.DrawMasks(batch);
            foreach (var node in Containers.ActiveNodes)
                node.Item.DrawLightMask(batch);
            Enemy.DrawLightMasks(batch);
            player.DrawLightMask(batch);

            // The final room also lights the gold chest, at alpha 100 while it is locked, and the
            // exit doorway.
            if (FinalArea)
            {
                if (GoldChest.State == GoldChest.ChestState.Locked)
                    lightMask.Colour = Color.FromNonPremultiplied(255, 255, 255, 100);
                lightMask.Position = GoldChest.Position;
                lightMask.Draw(batch);
                // The colour is reset so that the exit mask, and later frames, draw at full
                // strength.
                lightMask.Colour = Color.White;

                lightMask.Position = exit.Position;
                lightMask.Draw(batch);
            }
        }

        /// <summary>
        /// Points the scan cone from the chest toward the player. DrawHidden reuses the rotation
        /// set here, so this call comes first in a frame.
        /// </summary>
        public void DrawScanMask(SpriteBatch batch)
        {
            scanMask.Position = player.Chest.Position;
            scanMask.Rotation = XNMath.AngleFromDirection(XNMath.GetDirection(player.Chest.Position, player.Position));
            scanMask.Draw(batch);
        }

        /// <summary>
        /// Draws the seals and charges them when seen. The test circle has radius 200 and is
        /// centred 150 pixels from the player along the scan rotation minus a quarter turn. Only
        /// hardcore players charge seals; each overlapping frame calls Charge with a rumble and a
        /// shake. Once Charged, every active enemy is killed, the sixth boss appears in
        /// Sections[7], the boss camera is released, and the seal is returned after the loop ends.
        /// </summary>
        public void DrawHidden(TimeSpan elapsed, SpriteBatch batch)
        {
            Circle maskOfTruth = new Circle(player.Position + new Vector2((float)System.Math.Cos(scanMask.Rotation - MathHelper.PiOver2) * 150,
                (float)System.Math.Sin(scanMask.Rotation - MathHelper.PiOver2) * 150), 200);
            foreach (var node in Seals.ActiveNodes)
            {
                Seal seal = node.Item;
                if ((player.Hardcore) && (!seal.Charged) && (maskOfTruth.Contains(seal.BoundingCircle())))
                {
                    seal.Charge();
                    XNInput.Rumble(player.PlayerIndex, TimeSpan.FromSeconds(0.1), 0.2f);
                    GameplayScreen.Instance.Shake(player.PlayerIndex, 10, TimeSpan.FromMilliseconds(100));
                    if (seal.Charged)
                    {
                        for (int i = 0; i < Enemy.AllEnemies.Count; i++)
                        {
                            Enemy enemy = Enemy.AllEnemies[i];
                            if (enemy.State == Enemy.EnemyState.Active)
                                enemy.Kill(Vector2.Zero);
                        }
                        GameplayScreen.Instance.Flash(Color.White);
                        Boss6 boss6 = Boss6.Get().Item;
                        boss6.Initialise(this, Sections[7]);
                        AddFlash(boss6.Position, Vector2.One, Color.White);
                        bossCamera = false;
                        Seals.FlagForReturn(node);
                    }
                }
                seal.Draw(elapsed, batch);
            }
            Seals.ReturnAllFlagged();
        }

        /// <summary>
        /// Draws the room in call order: floor sections, floor impacts, trapdoor, switches and
        /// ripples, walls and doorways, floor spikes, containers, debris, pickups, fires and
        /// chests. Enemies and the player follow, then hazards, lights, keyhole, projectiles, wall
        /// spikes, impacts, doorway tops, champions, wisps, flashes and floating text. During the
        /// exit look-at, elapsed is zeroed so everything pauses; during transitions only enemies
        /// pause.
        /// </summary>
        public void Draw(TimeSpan elapsed, SpriteBatch batch)
        {
            if (lookAtPoint)
                elapsed = TimeSpan.Zero;
            for (int i = 0; i < ActiveSections; i++)
            {
                Sections[i].Draw(elapsed, batch);
            }
            foreach (var node in floorImpacts.ActiveNodes)
                node.Item.Draw(batch);
            if (Type == AreaType.TrapdoorRoom)
                TrapDoor.Draw(batch);
            foreach (var node in FloorSwitches.ActiveNodes)
                node.Item.Draw(batch);
            Ripples.Draw(elapsed, batch);
            for (int i = 0; i < activeWalls; i++)
            {
                walls[i].Draw(batch);
            }
            if (HasEntrance)
                entrance.Draw(batch);
            if (HasExit)
                exit.Draw(batch);
            foreach (var node in SpikesFloor.ActiveNodes)
                node.Item.Draw(elapsed, batch);
            foreach (var node in Containers.ActiveNodes)
                node.Item.Draw(batch);
            Gibs.Draw(batch);
            Treasure.DrawAll(elapsed, batch);
            foreach (var node in Pickup.AllPickups.ActiveNodes)
                node.Item.Draw(batch);
            Fires.Draw(elapsed, batch);
            if (HasChest)
                Chest.Draw(batch);
            if (FinalArea)
                GoldChest.Draw(batch);
            Enemy.DrawAll((TransitionIn || TransitionOut) ? TimeSpan.Zero : elapsed, batch);
            player.Draw(elapsed, batch);
            foreach (var node in WallShooters.ActiveNodes)
                node.Item.Draw(batch);
            foreach (var node in SpinningBlades.ActiveNodes)
                node.Item.Draw(batch);
            foreach (var node in Teleporters.ActiveNodes)
                node.Item.Draw(batch);
            foreach (var node in Lights.ActiveNodes)
                node.Item.Draw(elapsed, batch);
            if (exitCriteria == ExitCriteria.Key)
                Keyhole.Draw(batch);
            WallShooter.DrawAllProjectiles(batch);
            foreach (var node in SpikesWall.ActiveNodes)
                node.Item.Draw(elapsed, batch);

            // Wall impacts
            foreach (var node in wallImpacts.ActiveNodes)
            {
                XNAnimatedSprite impact = node.Item;
                impact.Draw(elapsed, batch);
                // Finished impacts are flagged inside the loop and returned after it.
                if (impact.AnimationController.IsFinished)
                    wallImpacts.FlagForReturn(node);
            }
            wallImpacts.ReturnAllFlagged();
            
            if (HasEntrance)
                entranceTop.Draw(batch);
            if (HasExit)
                exitTop.Draw(batch);

            foreach (var node in champions.ActiveNodes)
                node.Item.Draw(elapsed, batch);
            foreach (var node in Wisps.ActiveNodes)
                node.Item.Draw(batch);
            foreach (var node in flashs.ActiveNodes)
            {
                XNAnimatedSprite flash = node.Item;
                flash.Draw(elapsed, batch);
                if (flash.AnimationController.IsFinished)
                    flashs.FlagForReturn(node);
            }
            flashs.ReturnAllFlagged();
            FloatingTexts.Draw(batch);
        }

        /// <summary>
        /// Returns the fixed area camera during the exit look-at or in a boss room, and the
        /// player's own camera otherwise; AddFlash positions its sounds relative to it.
        /// </summary>
        public XNCamera2D Camera
        {
            get
            {
                if ((lookAtPoint) || (bossCamera))
                    return camera;
                return player.Camera;
            }
        }
	}
}
