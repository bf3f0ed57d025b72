/*
 * Runs the single player character, from gamepad input through combat, pickups, damage and
 * drawing. The static Initialise builds the one shared instance, with its sprites, sounds, pools
 * and particle systems, and the per-run Initialise resets the game state for a new run. Each frame
 * HandleInput turns the pad into movement, sword swings, timed shots, chest dashes, Voodoo, camera
 * offset and trapdoor or chest interaction. HandleCollisions then resolves the sword and the
 * player's projectiles against the area, collects drops, treasure and pickups, and applies fire,
 * shooter and spike hazards. Hit, SetStatusEffects and DropCurrentPlayerDrop share the
 * invulnerability, flee and weapon flags, and dropping a weapon closes the area exit until it is
 * picked up again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using XN;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;

namespace Dungeon
{
  public partial class Player : XN4DirectionSprite
  {
    /// <summary>
    /// Abilities gained through Collect and kept in the Abilities set. In this class Dash enables
    /// the chest charge, Houdini the chest toggle on Y, Slash and Kaboom enlarge the sword and the
    /// shot explosion, Knives adds a projectile to each swing, Voodoo binds B, Fireproof prevents
    /// the fire panic and IronGrip can keep a weapon that would be dropped.
    /// </summary>
    public enum PlayerAbilities
    {
      Betty,
      Houdini,
      Heartbreaker,
      Dash,
      Slash,
      Toasty,
      Kaboom,
      Scatter,
      Knives,
      Voodoo,
      Fireproof,
      IronGrip,
    }

    /// <summary>
    /// Cast to int, each value is the index of an animation slot. LoadContent adds the five sets
    /// for every view in exactly this order, so indexes 0 to 4 line up with the GetAnimation calls
    /// there, and reordering the enum would mismatch them.
    /// </summary>
    enum PlayerAnimations
    {
      Walk,
      WalkNoWeapon,
      AttackSword,
      Aim,
      Key,
    }

    public enum PlayerState
    {
      Inactive,
      Active,
      Dead,
    }

    /// <summary>
    /// The only instance. It is created by the static Initialise, and GetDirection and the Voodoo
    /// screen shake read it.
    /// </summary>
    public static Player PlayerOne;

    /// <summary>
    /// Passed both as the pad to test and as the out argument of IsNewButtonPress, so those calls
    /// can overwrite it during HandleInput.
    /// </summary>
    public PlayerIndex PlayerIndex;

    /// <summary>
    /// Set false by the constructor and true by the per-run Initialise.
    /// </summary>
    bool isAssignedPlayerIndex;

    public bool Champion;

    public int GoldChestChoice;

    public bool First;

    public PlayerState State;
    XNSprite dead;
    XNSprite shadow;

    /// <summary>
    /// Weapons lying on the floor after DropCurrentPlayerDrop throws them. HandleCollisions picks
    /// one up once it has stopped within 35 units of the player.
    /// </summary>
    PlayerDrop sword;
    PlayerDrop betty;
    TimeSpan resetBettyTime;
    TimeSpan resetSwordTime;
    public bool HasBetty;
    public bool HasSword;

    /// <summary>
    /// Starts true in each run and is cleared the first time a Betty pickup is collected.
    /// </summary>
    public bool Hardcore;

    public bool MasterDefeated;

    XNSprite controls;

    /// <summary>
    /// Each flag makes its splash screen or sound appear once. The per-run Initialise does not
    /// clear them, so they persist for the life of the instance.
    /// </summary>
    bool playedDazedSound;
    bool shownSwordSplash;
    bool shownWeaponDroppedSplash;
    bool shownFireSplash;
    bool shownTrapdoorSplash;

    /// <summary>
    /// Current status effects. Effects.Add returns only the difference, which SetStatusEffects uses
    /// to react to newly gained effects.
    /// </summary>
    public StatusEffects Effects;
    XNParticleSystem fireParticles;
    XNParticleSystem poisonParticles;
    XNParticleSystem rageParticles;
    XNParticleSystem luckyParticles;
    XNParticleSystem invincibleParticles;
    XNSprite dazed;
    TimeSpan fleeTime;
    TimeSpan fireTime;
    TimeSpan poisonTime;
    TimeSpan dazedTime;
    /// <summary>
    /// Set when fire is gained. While it stays set and the player is not Fireproof, standing still
    /// after half a second of fire or taking any hit starts a two-second flee.
    /// </summary>
    bool fireWarning;
    bool flee;
    /// <summary>
    /// Last movement or dash direction. Charge damage uses it as the knockback direction, and a
    /// flee replaces it with a random one.
    /// </summary>
    Vector2 direction;
    Vector2 hitDirection;
    /// <summary>
    /// Knockback strength set by Hit: 1 for a hit that lands, 0.4 for one absorbed by
    /// invulnerability. SetView(float) does nothing while it is above zero, so the sprite keeps
    /// facing the same way while knocked back.
    /// </summary>
    float force;
    float chestForce;
    bool damaged;

    XNSprite fireLightMask;

    public PlayerChest Chest;
    public bool HasChest;
    public bool ChestIsFollowing;
    /// <summary>
    /// Pool with room for one mini chest, drawn by Draw and emptied by Reset.
    /// </summary>
    XNPool<MiniChest> miniChests;
    public bool InChest;
    public bool ChestChargeReady;
    TimeSpan chestChargeCooldown;

    /// <summary>
    /// Enemies already struck by the current chest dash. It is cleared when a dash starts, so each
    /// enemy takes charge damage at most once per dash.
    /// </summary>
    List<Enemy> enemyHitList;

    /// <summary>
    /// Frame time read by HandleInput, which takes no time parameter, to scale movement and the
    /// camera easing.
    /// </summary>
    TimeSpan elapsedGameTime;
    TimeSpan invulnerableTime;
    /// <summary>
    /// Protection after a landed hit. Hit sets it for two seconds, and while it holds,
    /// HandleCollisions skips every hazard check.
    /// </summary>
    bool invulnerable;

    Area area;
    public Section Section;

    /// <summary>
    /// Distance moved this frame, recomputed from a per-millisecond factor each time the player can
    /// move.
    /// </summary>
    float movementSpeed;

    /// <summary>
    /// swordActive marks a swing in progress and blocks new swings, aiming and movement.
    /// swordAttack is a one-frame flag: HandleCollisions applies the swing's damage once and then
    /// clears it.
    /// </summary>
    bool swordActive;
    bool swordAttack;
    XNSprite swordSlash;

    /// <summary>
    /// Base damage of each attack. HandleCollisions doubles the sword, explosion, projectile and
    /// charge damage to enemies while Rage is set.
    /// </summary>
    int strengthShot;
    int strengthKnife;
    int strengthChestShot;
    int strengthMayhemShot;
    int strengthExplosion;
    int strengthSword;
    int strengthCharge;

    /// <summary>
    /// Slash raises radiusSword to 45 and Kaboom raises radiusShotExplosion to 150.
    /// </summary>
    int radiusSword;
    int radiusShotExplosion;

    XNSprite crosshairs;
    /// <summary>
    /// Firing clears canShoot and sets timeToNextShot to one second, or half a second under Rage.
    /// </summary>
    bool canShoot;
    bool aiming;
    float shootAngle;
    TimeSpan timeToNextShot;
    TimeSpan timeToNextChestShot;
    TimeSpan timeToNextMiniChestShot;
    Texture2D shotTexture;
    Texture2D scatterShotTexture;
    Texture2D swordShotTexture;
    Texture2D chestShotTexture;
    Texture2D impactTexture;
    XNPool<Projectile> projectiles;
    XNParticleSystem projParticles;
    XNParticleSystem projSmokeParticles;
    XNParticleSystem projShockwaveParticles;
    XNParticleSystem projShockwaveSmallParticles;
    TimeSpan particleDelay;
    XNParticleSystem dustParticles;
    XNParticleSystem bloodParticles;
    /// <summary>
    /// Scratch angle range in radians, rewritten by Hit and by projectile deflection. Hit then uses
    /// it to scatter dropped items and to rotate the corpse.
    /// </summary>
    float minAngle;
    float maxAngle;

    public XNCamera2D Camera;
    Vector2 cameraOffset;
    /// <summary>
    /// Extra camera offset from the sticks. HandleInput clamps it and eases it back to zero.
    /// </summary>
    Vector2 cameraStickOffset;
    float cameraTween;
    float cameraZoom;
    float cameraZoomMax;
    float cameraZoomMin;
    float cameraZoomSpeedIn;
    float cameraZoomSpeedOut;

    /// <summary>
    /// True when the stick was idle this frame. Draw then passes zero elapsed time, so the walk
    /// animation freezes on its current frame.
    /// </summary>
    bool stopped;
    bool moveToPoint;
    Vector2 fromPoint;
    Vector2 toPoint;
    float moveAmount;
    bool enteringArea;
    bool exitingArea;
    /// <summary>
    /// When one of these is set, the A button opens the trapdoor, the chest or the gold chest, in
    /// that order of priority.
    /// </summary>
    bool onTrapdoor;
    bool onChest;
    bool onGoldChest;

    /// <summary>
    /// Lives start at 5 and are capped at 20. LivesCollected holds the highest Lives value reached.
    /// </summary>
    public int Lives;
    public int LivesCollected;
    public int GoldKeys;
    public bool HasKey;

    TimeSpan delay;
    /// <summary>
    /// While set, HandleInput ignores the pad, and Draw shows the startKO animation in place of the
    /// normal sprite.
    /// </summary>
    public bool Starting;
    XNAnimatedSprite startKO;
    bool drawChest;
    int startingStage;

    public XNHashSet<PlayerAbilities> Abilities;
    /// <summary>
    /// Temporary bonuses. Rage and Lucky add time on each call, while invincibility restarts at 30
    /// seconds.
    /// </summary>
    public bool Rage;
    public bool Lucky;
    bool invincible;
    TimeSpan rageTime;
    TimeSpan luckyTime;
    TimeSpan invincibleTime;

    /// <summary>
    /// Mayhem mode: the player starts inside a following chest, the camera zooms differently, the
    /// right stick sets a firing angle, and damage lowers the area's MayhemLevel in place of
    /// costing lives.
    /// </summary>
    bool mayhem;
    float stickFireAngle;
    bool stickFiring;
    TimeSpan survivalTime;

    SoundEffect lifeSound;
    SoundEffect treasureSound;
    SoundEffect newAbilitySound;
    SoundEffect dazedSound;
    SoundEffect hitSound;
    SoundEffect swordSound;
    SoundEffect shotSound;
    SoundEffect mayhemShotSound;
    SoundEffect reloadSound;
    SoundEffect explodeSound;
    SoundEffect deadSound;
    SoundEffect fireSound;
    SoundEffect keySound;
    SoundEffect goldKeySound;
    SoundEffect voodooSound;
    /// <summary>
    /// Instances, unlike plain effects, can be checked for playing state and stopped, which the
    /// footstep and low-life loops need.
    /// </summary>
    SoundEffectInstance coinSoundInstance;
    SoundEffectInstance lowlifeSoundInstance;
    SoundEffectInstance footstepsSoundInstance;
    SoundEffectInstance footstepsWaterSoundInstance;

    /// <summary>
    /// Private, so the only way to build a player is the static Initialise. It sets the base
    /// strengths and radii, creates the pools, chest, hit list, ability set and camera, and then
    /// loads content. MiniChest.Initialise runs before the mini chest pool is created.
    /// </summary>
    private Player(ContentManager content)
    {
      strengthShot = 1;
      strengthKnife = 1;
      strengthChestShot = 1;
      strengthMayhemShot = 6;
      strengthExplosion = 5;
      strengthSword = 3;
      strengthCharge = 10;

      radiusSword = 35;
      radiusShotExplosion = 75;

      isAssignedPlayerIndex = false;

      // At most 100 of the player's own projectiles can be active at once.
      projectiles = new XNPool<Projectile>(100);

      Chest = new PlayerChest(content);

      MiniChest.Initialise(content);

      miniChests = new XNPool<MiniChest>(1);

      enemyHitList = new List<Enemy>(10);

      Abilities = new XNHashSet<PlayerAbilities>(7);

      Camera = new XNCamera2D();

      LoadContent(content);

      SortLevel = 5;
      DepthSort = true;
    }
    
    /// <summary>
    /// Must run before anything reads PlayerOne. Calling it again replaces the instance and reloads
    /// all content.
    /// </summary>
    public static void Initialise(ContentManager content)
    {
      PlayerOne = new Player(content);
    }

    /// <summary>
    /// Resets one run's state: 5 lives, active, able to shoot and dash, no sword, no gold keys,
    /// hardcore on. Abilities, status effects, splash flags and pools are left as they were. In
    /// mayhem the chest starts following with the player inside it, and cameraZoom is set only in
    /// that branch.
    /// </summary>
    public void Initialise(PlayerIndex playerIndex, bool first, bool champion, bool mayhem)
    {
      PlayerIndex = playerIndex;
      this.mayhem = mayhem;
      isAssignedPlayerIndex = true;
      Lives = 5;
      LivesCollected = 5;
      State = PlayerState.Active;
      HasChest = mayhem;
      ChestIsFollowing = mayhem;
      canShoot = true;
      ChestChargeReady = true;
      HasSword = false;
      GoldKeys = 0;
      Hardcore = true;
      MasterDefeated = false;

      Champion = champion;
      GoldChestChoice = 0;

      First = first;

      if (mayhem)
      {
        cameraZoomMin = 2f;
        cameraZoomMax = 1.3f;
        cameraZoomSpeedIn = 0.5f;
        cameraZoomSpeedOut = 1f;
        cameraZoom = cameraZoomMin;
        EnterChest();
      }
      else
      {
        cameraZoomMin = 2f;
        cameraZoomMax = 1.6f;
        cameraZoomSpeedIn = 0.025f;
        cameraZoomSpeedOut = 0.1f;
      }
    }

    /// <summary>
    /// Adds five animation sets for each of the four views, in the same order as PlayerAnimations.
    /// The left view reuses the right-facing texture, flipped horizontally.
    /// </summary>
    private void LoadContent(ContentManager content)
    {
      AddAnimation((int)SpriteView.Front, new XNAnimation(content.Load<Texture2D>("Player/frontwithsword"), new Vector2(40, 78), "f", 0.05f, XNAnimationFrameDirection.RIGHT, true));
      AddAnimation((int)SpriteView.Right, new XNAnimation(content.Load<Texture2D>("Player/rightwithsword"), new Vector2(58, 49), "r", 0.05f, XNAnimationFrameDirection.RIGHT, true));
      AddAnimation((int)SpriteView.Back, new XNAnimation(content.Load<Texture2D>("Player/backwithsword"), new Vector2(35, 66), "b", 0.05f, XNAnimationFrameDirection.RIGHT, true));
      AddAnimation((int)SpriteView.Left, new XNAnimation(content.Load<Texture2D>("Player/rightwithsword"), new Vector2(58, 49), "l", 0.05f, XNAnimationFrameDirection.RIGHT, true));
      GetAnimation((int)SpriteView.Left, 0).SpriteEffect = SpriteEffects.FlipHorizontally;

      AddAnimation((int)SpriteView.Front, new XNAnimation(content.Load<Texture2D>("Player/frontwalk"), new Vector2(39, 50), "fn", 0.05f, XNAnimationFrameDirection.RIGHT, true));
      AddAnimation((int)SpriteView.Right, new XNAnimation(content.Load<Texture2D>("Player/rightwalk"), new Vector2(35, 49), "rn", 0.05f, XNAnimationFrameDirection.RIGHT, true));
      AddAnimation((int)SpriteView.Back, new XNAnimation(content.Load<Texture2D>("Player/backwalk"), new Vector2(45, 47), "bn", 0.05f, XNAnimationFrameDirection.RIGHT, true));
      AddAnimation((int)SpriteView.Left, new XNAnimation(content.Load<Texture2D>("Player/rightwalk"), new Vector2(35, 49), "ln", 0.05f, XNAnimationFrameDirection.RIGHT, true));
      GetAnimation((int)SpriteView.Left, 1).SpriteEffect = SpriteEffects.FlipHorizontally;

      AddAnimation((int)SpriteView.Front, new XNAnimation(content.Load<Texture2D>("Player/frontattack"), new Vector2(48, 96), "fs", 0.1f, XNAnimationFrameDirection.RIGHT, false));
      AddAnimation((int)SpriteView.Right, new XNAnimation(content.Load<Texture2D>("Player/rightattack"), new Vector2(88, 47), "rs", 0.1f, XNAnimationFrameDirection.RIGHT, false));
      AddAnimation((int)SpriteView.Back, new XNAnimation(content.Load<Texture2D>("Player/backattack"), new Vector2(40, 92), "bs", 0.1f, XNAnimationFrameDirection.RIGHT, false));
      AddAnimation((int)SpriteView.Left, new XNAnimation(content.Load<Texture2D>("Player/rightattack"), new Vector2(88, 47), "ls", 0.1f, XNAnimationFrameDirection.RIGHT, false));
      GetAnimation((int)SpriteView.Left, 2).SpriteEffect = SpriteEffects.FlipHorizontally;

      AddAnimation((int)SpriteView.Front, new XNAnimation(content.Load<Texture2D>("Player/frontaim"), new Vector2(33, 51), "fa", 0.1f, XNAnimationFrameDirection.RIGHT, true));
      AddAnimation((int)SpriteView.Right, new XNAnimation(content.Load<Texture2D>("Player/rightaim"), new Vector2(70, 49), "ra", 0.1f, XNAnimationFrameDirection.RIGHT, true));
      AddAnimation((int)SpriteView.Back, new XNAnimation(content.Load<Texture2D>("Player/backaim"), new Vector2(34, 46), "ba", 0.1f, XNAnimationFrameDirection.RIGHT, true));
      AddAnimation((int)SpriteView.Left, new XNAnimation(content.Load<Texture2D>("Player/rightaim"), new Vector2(70, 49), "la", 0.1f, XNAnimationFrameDirection.RIGHT, true));
      GetAnimation((int)SpriteView.Left, 3).SpriteEffect = SpriteEffects.FlipHorizontally;

      AddAnimation((int)SpriteView.Front, new XNAnimation(content.Load<Texture2D>("Player/frontkey"), new Vector2(37, 50), "fk", 0.05f, XNAnimationFrameDirection.RIGHT, true));
      AddAnimation((int)SpriteView.Right, new XNAnimation(content.Load<Texture2D>("Player/rightkey"), new Vector2(55, 49), "rk", 0.05f, XNAnimationFrameDirection.RIGHT, true));
      AddAnimation((int)SpriteView.Back, new XNAnimation(content.Load<Texture2D>("Player/backkey"), new Vector2(37, 47), "bk", 0.05f, XNAnimationFrameDirection.RIGHT, true));
      AddAnimation((int)SpriteView.Left, new XNAnimation(content.Load<Texture2D>("Player/rightkey"), new Vector2(55, 49), "lk", 0.05f, XNAnimationFrameDirection.RIGHT, true));
      GetAnimation((int)SpriteView.Left, 4).SpriteEffect = SpriteEffects.FlipHorizontally;

      // The player starts unarmed and facing right.
      SetAnimation(PlayerAnimations.WalkNoWeapon);
      SetView(SpriteView.Right);
      
      // Stopped until play begins. It draws above the player at sort level 6.
      startKO = new XNAnimatedSprite();
      startKO.CurrentAnimation.Initialise(content.Load<Texture2D>("Player/startko"), new Vector2(58, 56), "startko", 1.5f, XNAnimationFrameDirection.RIGHT, false);
      startKO.Stop();
      startKO.SortLevel = 6;

      dead = new XNSprite(content.Load<Texture2D>("Player/dead"));
      dead.SortLevel = 6;

      shadow = new XNSprite(content.Load<Texture2D>("Area/shadow"));
      shadow.Scale = new Vector2(2);
      shadow.SortLevel = 7;

      sword = new PlayerDrop(content, content.Load<Texture2D>("Player/sword"));
      sword.SortLevel = 7;

      betty = new PlayerDrop(content, content.Load<Texture2D>("Player/betty"));
      betty.SortLevel = 7;

      swordSlash = new XNSprite(content.Load<Texture2D>("Player/slash"));
      swordSlash.SortLevel = 0;

      shotTexture = content.Load<Texture2D>("Player/shot");
      scatterShotTexture = content.Load<Texture2D>("Player/scattershot");
      swordShotTexture = content.Load<Texture2D>("Player/swordshot");
      impactTexture = content.Load<Texture2D>("Player/impact");
      chestShotTexture = content.Load<Texture2D>("Player/chestshot");

      crosshairs = new XNSprite(content.Load<Texture2D>("Player/crosshairs"));
      // Moving the origin to 150 texture pixels makes the crosshair pivot around that point.
      // Placed at the player and rotated by shootAngle, it sits out along the aim line.
      crosshairs.Origin = new Vector2(crosshairs.Origin.X, 150);
      crosshairs.SortLevel = 0;

      // The second argument of each particle system is its capacity.
      projParticles = new ParticleProjectileTrail(content.Load<Texture2D>("Particles/trail"), 100);
      projParticles.SortLevel = 6;
      projSmokeParticles = new ParticleProjectileSmoke(content.Load<Texture2D>("Particles/trail"), 100);
      projSmokeParticles.SortLevel = 6;
      projShockwaveParticles = new ParticleShockwave(content.Load<Texture2D>("Particles/explosion"), 5);
      projShockwaveParticles.SortLevel = 6;
      projShockwaveSmallParticles = new ParticleShockwaveSmall(content.Load<Texture2D>("Particles/explosion"), 5);
      projShockwaveSmallParticles.SortLevel = 6;
      bloodParticles = new ParticlePlayerBlood(content.Load<Texture2D>("Particles/explosion"), 3);
      bloodParticles.SortLevel = 2;
      dustParticles = new ParticleDust(content.Load<Texture2D>("Particles/trail"), 3);
      dustParticles.SortLevel = 6;

      fireParticles = new ParticleFireTrail(content.Load<Texture2D>("Particles/fire"), 50);
      fireParticles.SortLevel = 2;
      poisonParticles = new ParticlePoisonTrail(content.Load<Texture2D>("Particles/trail2"), 50);
      poisonParticles.SortLevel = 2;
      rageParticles = new ParticleRage(content.Load<Texture2D>("Particles/rage"), 50);
      rageParticles.SortLevel = 2;
      luckyParticles = new ParticleLucky(content.Load<Texture2D>("Particles/rage"), 3);
      luckyParticles.SortLevel = 2;
      invincibleParticles = new ParticleInvincible(content.Load<Texture2D>("Particles/explosion"), 1);
      invincibleParticles.SortLevel = 2;
      dazed = new XNSprite(content.Load<Texture2D>("Player/dazed"));
      dazed.SortLevel = 2;

      fireLightMask = new XNSprite(content.Load<Texture2D>("Area/lightmask"));
      fireLightMask.Scale = new Vector2(2);

      controls = new XNSprite(content.Load<Texture2D>("Splash/controls"));
      controls.Position = new Vector2(80, 120);
      controls.Scale = new Vector2(0.5f);
      controls.SortLevel = 1;
      
      lifeSound = content.Load<SoundEffect>("Player/Sounds/heart");
      treasureSound = content.Load<SoundEffect>("Player/Sounds/treasure");
      newAbilitySound = content.Load<SoundEffect>("Player/Sounds/newability");
      dazedSound = content.Load<SoundEffect>("Player/Sounds/dazed");
      hitSound = content.Load<SoundEffect>("Player/Sounds/hit");
      deadSound = content.Load<SoundEffect>("Sounds/menushot");
      swordSound = content.Load<SoundEffect>("Player/Sounds/sword");
      shotSound = content.Load<SoundEffect>("Player/Sounds/gunshot");
      mayhemShotSound = content.Load<SoundEffect>("Player/Sounds/mayhemshot");
      reloadSound = content.Load<SoundEffect>("Player/Sounds/reload");
      explodeSound = content.Load<SoundEffect>("Sounds/explosion");
      fireSound = content.Load<SoundEffect>("Sounds/fire");
      keySound = content.Load<SoundEffect>("Sounds/pickupkey");
      goldKeySound = content.Load<SoundEffect>("Sounds/epic");
      voodooSound = content.Load<SoundEffect>("Player/Sounds/voodoo");
      // The same local is reused to build each of the three looping instances.
      SoundEffect soundEffect = content.Load<SoundEffect>("Player/Sounds/lowlife");
      lowlifeSoundInstance = soundEffect.CreateInstance();
      soundEffect = content.Load<SoundEffect>("Player/Sounds/footsteps");
      footstepsSoundInstance = soundEffect.CreateInstance();
      soundEffect = content.Load<SoundEffect>("Player/Sounds/footstepswater");
      footstepsWaterSoundInstance = soundEffect.CreateInstance();
      footstepsWaterSoundInstance.Volume = .4f;
    }

    /// <summary>
    /// Clears every particle system, the chest particles, the projectiles and the mini chests.
    /// Lives, abilities and flags are left untouched.
    /// </summary>
    public void Reset()
    {
      projParticles.Clear();
      projSmokeParticles.Clear();
      projShockwaveParticles.Clear();
      projShockwaveSmallParticles.Clear();
      dustParticles.Clear();
      bloodParticles.Clear();
      fireParticles.Clear();
      luckyParticles.Clear();
      poisonParticles.Clear();
      rageParticles.Clear();
      Chest.ClearParticles();
      projectiles.Clear();
      miniChests.Clear();
    }

    /// <summary>
    /// Applies one frame of pad input, only while the player is active, not fleeing and not
    /// starting. Steps in order: chest dash or weapons, movement and footsteps, the Houdini toggle,
    /// Voodoo, camera stick offset, then A-button interaction. Some steps depend on flags set by
    /// earlier ones in the same frame, such as aiming and swordActive.
    /// </summary>
    public void HandleInput(XNInput input)
    {
      GamePadState state = input.CurrentGamePadStates[(int)PlayerIndex];

      if (State == PlayerState.Active && !flee && !Starting)
      {
        // Stick Y is positive when pushed up while screen Y grows downward, so Y is negated.
        Vector2 movementDirection = new Vector2(state.ThumbSticks.Left.X, -state.ThumbSticks.Left.Y);
        
        if (InChest)
        {
          // A dash needs the player inside the chest, the Dash ability, a ready charge, a pushed
          // stick and a fresh X press. It locks the direction, sets a 30 chest force, starts a
          // two-second cooldown and arms the spikes.
          if (Abilities.Contains(PlayerAbilities.Dash))
          {
            if (ChestChargeReady)
            {
              if (movementDirection != Vector2.Zero)
              {
                if (input.IsNewButtonPress(Buttons.X, PlayerIndex, out PlayerIndex))
                {
                  Chest.Charging = true;
                  direction = movementDirection;
                  chestForce = 30.0f;
                  chestChargeCooldown = TimeSpan.FromSeconds(2.0);
                  ChestChargeReady = false;
                  Chest.SpikesActive = true;
                  enemyHitList.Clear();
                }
              }
            }
          }
        }
        else if (!swordActive)
        {
          if (HasBetty)
          {
            bool wasAiming = aiming;
            // Aiming is held, not toggled: the right trigger at least halfway or the right
            // shoulder held.
            aiming = (state.Triggers.Right >= 0.5f || state.Buttons.RightShoulder == ButtonState.Pressed);
            
            if (aiming != wasAiming)
            {
              if (aiming)
              {
                // The key must be dropped first. SetAnimation ignores every call while HasKey is
                // set, and dropping it clears that flag so the Aim animation can take effect.
                if (HasKey)
                {
                  DropCurrentPlayerDrop(LookAngle, LookAngle);
                }
                SetAnimation(PlayerAnimations.Aim);
              }
              else
              {
                if (HasSword)
                {
                  SetAnimation(PlayerAnimations.Walk);
                }
                else
                {
                  SetAnimation(PlayerAnimations.WalkNoWeapon);
                }
              }
            }

            if (aiming)
            {
              crosshairs.Position = Position;
              crosshairs.Rotation = shootAngle;
              
              if (canShoot)
              {
                // X is tested as held, not as a new press, so holding it keeps firing each time
                // canShoot returns after the cooldown. The shot is timed with a one-second life;
                // when it reaches TimeUp, HandleCollisions explodes it.
                if (state.Buttons.X == ButtonState.Pressed)
                {
                  Vector2 shootDirection = XNMath.DirectionFromAngle(shootAngle);
                  Projectile projectile = projectiles.Get().Item;
                  projectile.InitialiseTimed(area, Section, shotTexture, impactTexture, strengthShot, Position, shootDirection, 0.9f, 0.0f, TimeSpan.FromSeconds(1.0));
                  shotSound.Play(0.2f, XNMath.RandomBetween(-0.1f, 0.1f), 0);
                  canShoot = false;
                  timeToNextShot = (Rage ? TimeSpan.FromSeconds(0.5) : TimeSpan.FromSeconds(1.0));
                }
              }
            }
          }
          else
          {
            aiming = false;
          }

          // Aiming blocks the sword, so while aiming X only fires Betty.
          if (HasSword && !swordActive && !aiming)
          {
            if (input.IsNewButtonPress(Buttons.X, PlayerIndex, out PlayerIndex))
            {
              if (HasKey)
              {
                DropCurrentPlayerDrop(LookAngle, LookAngle);
              }

              swordActive = true;
              swordAttack = true;
              stopped = false;
              SetAnimation(PlayerAnimations.AttackSword);
              swordSound.Play(1.0f, -1.0f, 0);

              // The slash sprite restarts at scale 0.6 each swing, and Draw grows it by 2.5 per
              // second while the swing lasts. After 0.2 seconds it is at 1.1.
              if (Abilities.Contains(PlayerAbilities.Slash))
              {
                swordSlash.Position = Position;
                swordSlash.Scale = new Vector2(0.6f);
                swordSlash.Rotation = LookAngle;
              }

              // Knives fire an untimed projectile along the facing direction, not the aim angle.
              // It has no cooldown beyond one per swing.
              if (Abilities.Contains(PlayerAbilities.Knives))
              {
                Vector2 shootDirection = XNMath.DirectionFromAngle(LookAngle);
                Projectile projectile = projectiles.Get().Item;
                projectile.Initialise(area, Section, swordShotTexture, impactTexture, strengthKnife, Position, shootDirection, 0.6f, 0.0f);
              }
            }
          }
        }

        // Speed rules are checked in order of precedence: poison, then carrying a key, aiming,
        // boosted (Rage, invincible or in the chest), then normal. Only the Milliseconds component
        // of the frame time is used. For a 16 ms frame that gives 1.6, 3.2, 0.48, 5.6 and 4.8
        // units.
        if (!swordActive && !Chest.Charging)
        {
          if (Effects.Poison)
          {
            movementSpeed = 0.1f * elapsedGameTime.Milliseconds;
          }
          else if (HasKey)
          {
            movementSpeed = 0.2f * elapsedGameTime.Milliseconds;
          }
          else if (aiming)
          {
            movementSpeed = 0.03f * elapsedGameTime.Milliseconds;
          }
          else if (Rage || invincible || InChest)
          {
            movementSpeed = 0.35f * elapsedGameTime.Milliseconds;
          }
          else
          {
            movementSpeed = 0.3f * elapsedGameTime.Milliseconds;
          }

          if (movementDirection != Vector2.Zero)
          {
            Move(movementDirection * movementSpeed);
            direction = movementDirection;
            if (!InChest)
            {
              // Footsteps play only outside the chest, and the water loop replaces the normal one
              // on water sections.
              if (Section.Surface == SurfaceType.Water)
              {
                if (footstepsWaterSoundInstance.State != SoundState.Playing)
                {
                  footstepsWaterSoundInstance.Play();
                }
              }
              else if (footstepsSoundInstance.State != SoundState.Playing)
              {
                footstepsSoundInstance.Play();
              }
            }
          }
          else
          {
            stopped = true;
            // Only one footstep loop is stopped per frame, so if both are playing the water loop
            // stops on the next idle frame.
            if (footstepsSoundInstance.State == SoundState.Playing)
            {
              footstepsSoundInstance.Stop();
            }
            else if (footstepsWaterSoundInstance.State == SoundState.Playing)
            {
              footstepsWaterSoundInstance.Stop();
            }
            // Standing still for more than half a second after catching fire, without Fireproof,
            // starts a two-second flee in a random direction. It also throws the held key or
            // weapon in any direction.
            if (fireWarning && !Abilities.Contains(PlayerAbilities.Fireproof) && fireTime.TotalSeconds > 0.5)
            {
              fireWarning = false;
              flee = true;
              fleeTime = TimeSpan.FromSeconds(2.0);
              fireTime = TimeSpan.FromSeconds(2.0);
              direction = XNMath.DirectionFromAngle(XNMath.RandomBetween(0, MathHelper.TwoPi));
              DropCurrentPlayerDrop(0.0f, MathHelper.TwoPi);
            }
          }

          if (InChest)
          {
            // With Houdini, Y toggles the chest, but only while it follows. Entering is refused
            // while burning, poisoned or dazed, and SetStatusEffects ejects the player if one of
            // these is gained inside.
            if (input.IsNewButtonPress(Buttons.Y, PlayerIndex, out PlayerIndex) && Abilities.Contains(PlayerAbilities.Houdini) && ChestIsFollowing)
            {
              ExitChest();
            }
          }
          else
          {
            if (input.IsNewButtonPress(Buttons.Y, PlayerIndex, out PlayerIndex) && Abilities.Contains(PlayerAbilities.Houdini) && ChestIsFollowing && !(Effects.Fire || Effects.Poison || Effects.Dazed))
            {
              EnterChest();
            }
          }
        }

        // Voodoo costs a damaging force-1 hit and then kills every Normal enemy not already dead.
        // While invulnerable or invincible, Hit absorbs that cost and no life is lost, but the
        // kill still happens.
        if (input.IsNewButtonPress(Buttons.B, PlayerIndex, out PlayerIndex) && Abilities.Contains(PlayerAbilities.Voodoo))
        {
          Hit(1, Vector2.Zero, true);
          for (int i = 0; i < Enemy.AllEnemies.Count; i++)
          {
            Enemy enemy = Enemy.AllEnemies[i];
            if (enemy.Type == Enemy.EnemyType.Normal)
            {
              if (enemy.State != Enemy.EnemyState.Dead)
              {
                enemy.Kill(XNMath.GetDirection(Position, enemy.Position));
              }
            }
          }
          voodooSound.Play();
          GameplayScreen.Instance.Flash(Color.Red);
          GameplayScreen.Instance.Shake(PlayerOne.PlayerIndex, 20.0f, TimeSpan.FromSeconds(0.5));
        }

        if (!mayhem)
        {
          // Outside mayhem, the left stick while aiming nudges the view 2 units per frame at full
          // tilt, up to 100. Otherwise the right stick pans 10 per frame, up to 300.
          if (aiming && state.ThumbSticks.Left != Vector2.Zero)
          {
            cameraStickOffset = new Vector2(
              MathHelper.Clamp(cameraStickOffset.X + (state.ThumbSticks.Left.X * 2.0f), -100.0f, 100.0f),
              MathHelper.Clamp(cameraStickOffset.Y + (-state.ThumbSticks.Left.Y * 2.0f), -100.0f, 100.0f));
            cameraTween = 0.0f;
          }
          else if (state.ThumbSticks.Right != Vector2.Zero)
          {
            cameraStickOffset = new Vector2(
              MathHelper.Clamp(cameraStickOffset.X + (state.ThumbSticks.Right.X * 10.0f), -300.0f, 300.0f),
              MathHelper.Clamp(cameraStickOffset.Y + (-state.ThumbSticks.Right.Y * 10.0f), -300.0f, 300.0f));
            cameraTween = 0.0f;
          }
          else if (cameraStickOffset != Vector2.Zero)
          {
            // With no stick input the offset eases home. cameraTween grows 0.005 per millisecond,
            // so it reaches 1 after 200 ms, for example 0.08 after one 16 ms frame. Since
            // SmoothStep starts from the already-reduced offset each frame, the offset falls
            // faster than a single SmoothStep curve.
            cameraTween = MathHelper.Min(cameraTween + (0.005f * (float)elapsedGameTime.TotalMilliseconds), 1.0f);
            cameraStickOffset = Vector2.SmoothStep(cameraStickOffset, Vector2.Zero, cameraTween);
          }
        }
        else
        {
          if (state.ThumbSticks.Right != Vector2.Zero)
          {
            // In mayhem the right stick only records the firing angle and flag. Stick Y is negated
            // as for movement.
            stickFireAngle = XNMath.AngleFromDirection(new Vector2(state.ThumbSticks.Right.X, -state.ThumbSticks.Right.Y));
            stickFiring = true;
          }
          else
          {
            stickFiring = false;
          }
        }

        // One press acts on at most one target, in order of priority: trapdoor, then chest, then
        // gold chest.
        if (input.IsNewButtonPress(Buttons.A, PlayerIndex, out PlayerIndex))
        {
          if (onTrapdoor)
          {
            area.TrapDoor.Open();
            area.OpenExit(false);
            onTrapdoor = false;
            if (!shownTrapdoorSplash)
            {
              GameplayScreen.Instance.ShowTrapdoorScreen();
              shownTrapdoorSplash = true;
            }
            GameplayScreen.Instance.HideInstruction();
          }
          else if (onChest)
          {
            onChest = false;
            area.Chest.Open();
            GameplayScreen.Instance.HideInstruction();
          }
          else if (onGoldChest)
          {
            onGoldChest = false;
            area.GoldChest.Open();
            // Opening the gold chest makes the player Champion and opens the moral choice screen.
            Champion = true;
            GameplayScreen.Instance.HideInstruction();
            GameplayScreen.Instance.ShowMoralChoiceScreen();
          }
        }
      }
    }

    /// <summary>
    /// Drops a carried key before entering, so the key leaves the player and the walk animation is
    /// restored.
    /// </summary>
    private void EnterChest()
    {
      if (HasKey)
      {
        DropCurrentPlayerDrop(LookAngle, LookAngle);
      }
      InChest = true;
    }

    /// <summary>
    /// Angle in degrees measured clockwise from up. Below 45 or above 315 faces back, up to 135
    /// faces right, up to 225 faces front, and the rest faces left. For example, 100 faces right,
    /// exactly 45 faces right and exactly 315 faces left. It does nothing while knockback force
    /// remains.
    /// </summary>
    private void SetView(float angle)
    {
      if (force <= 0)
      {
        if (angle < 45 || angle > 315)
        {
          SetView(SpriteView.Back);
        }
        else if (angle < 135)
        {
          SetView(SpriteView.Right);
        }
        else if (angle < 225)
        {
          SetView(SpriteView.Front);
        }
        else
        {
          SetView(SpriteView.Left);
        }
      }
    }
    
    /// <summary>
    /// Resolves one frame of contact in three phases: the current sword swing, the player's own
    /// projectiles, and then, while active, pickups, the chest charge and hazards. Each pool is
    /// changed only by flagging nodes during its loop and returning them after it.
    /// </summary>
    private void HandleCollisions(TimeSpan elapsed)
    {
      // A swing hits every overlapping active enemy, closed container, blade and unexploded wisp,
      // but only the first non-spot light. Rage doubles damage to enemies only; containers take
      // the base amount.
      if (swordAttack)
      {
        for (int i = 0; i < Enemy.AllEnemies.Count; i++)
        {
          Enemy enemy = Enemy.AllEnemies[i];
          if (enemy.State == Enemy.EnemyState.Active)
          {
            if (XNMath.CirclesIntersect(enemy.BoundingCircle(), SwordCollisionCircle))
            {
              if (Rage)
              {
                enemy.Hit(strengthSword * 2, XNMath.GetDirection(Position, enemy.Position), 20.0f, new StatusEffects());
              }
              else
              {
                enemy.Hit(strengthSword, XNMath.GetDirection(Position, enemy.Position), 20.0f, new StatusEffects());
              }
              XNInput.Rumble(PlayerIndex, TimeSpan.FromMilliseconds(100.0), 0.5f);
            }
          }
        }
        foreach (XNPool<Container>.Node containerNode in area.Containers.ActiveNodes)
        {
          Container container = containerNode.Item;
          if (container.State == Container.ContainerState.Closed)
          {
            if (XNMath.CirclesIntersect(container.BoundingCircle(), SwordCollisionCircle))
            {
              container.Hit(strengthSword, XNMath.GetDirection(Position, container.Position), false);
              XNInput.Rumble(PlayerIndex, TimeSpan.FromMilliseconds(100.0), 0.5f);
            }
          }
        }
        foreach (XNPool<Light>.Node lightNode in area.Lights.ActiveNodes)
        {
          Light light = lightNode.Item;
          if (light.Type != LightType.Spot)
          {
            if (!light.Destroyed)
            {
              if (XNMath.CirclesIntersect(light.BoundingCircle(), SwordCollisionCircle))
              {
                light.Hit(XNMath.GetDirection(Position, light.Position));
                break;
              }
            }
          }
        }
        foreach (XNPool<SpinningBlade>.Node bladeNode in area.SpinningBlades.ActiveNodes)
        {
          SpinningBlade blade = bladeNode.Item;
          if (XNMath.CirclesIntersect(blade.BoundingCircle(), SwordCollisionCircle))
          {
            blade.Hit(XNMath.GetDirection(Position, blade.Position));
          }
        }
        foreach (XNPool<Wisp>.Node wispNode in area.Wisps.ActiveNodes)
        {
          Wisp wisp = wispNode.Item;
          if (!wisp.Exploded)
          {
            if (XNMath.CirclesIntersect(wisp.BoundingCircle(), SwordCollisionCircle))
            {
              wisp.Hit(XNMath.GetDirection(Position, wisp.Position));
            }
          }
        }
        swordAttack = false;
      }

      foreach (XNPool<Projectile>.Node projectileNode in projectiles.ActiveNodes)
      {
        Projectile projectile = projectileNode.Item;

        // A timed shot that has run out explodes in radiusShotExplosion (75, or 150 with Kaboom).
        // It also hits the player with a non-damaging force-10 Hit, which costs no life but,
        // outside mayhem, reaches Hit's drop threshold and can knock the weapon away.
        if (projectile.State == Projectile.ProjectileState.TimeUp)
        {
          Circle shotExplosionCircle = new Circle(projectile.Position, radiusShotExplosion);
          for (int i = 0; i < Enemy.AllEnemies.Count; i++)
          {
            Enemy enemy = Enemy.AllEnemies[i];
            if (enemy.State == Enemy.EnemyState.Active)
            {
              if (XNMath.CirclesIntersect(enemy.BoundingCircle(), shotExplosionCircle))
              {
                if (Rage)
                {
                  enemy.Hit(strengthExplosion * 2, XNMath.GetDirection(projectile.Position, enemy.Position), 15.0f, new StatusEffects());
                }
                else
                {
                  enemy.Hit(strengthExplosion, XNMath.GetDirection(projectile.Position, enemy.Position), 15.0f, new StatusEffects());
                }
              }
            }
          }
          foreach (XNPool<Container>.Node containerNode in area.Containers.ActiveNodes)
          {
            Container container = containerNode.Item;
            if (container.State == Container.ContainerState.Closed)
            {
              if (XNMath.CirclesIntersect(container.BoundingCircle(), shotExplosionCircle))
              {
                container.Hit(strengthExplosion, XNMath.GetDirection(projectile.Position, container.Position), false);
              }
            }
          }
          foreach (XNPool<Light>.Node lightNode in area.Lights.ActiveNodes)
          {
            Light light = lightNode.Item;
            if (light.Type != LightType.Spot)
            {
              if (!light.Destroyed)
              {
                if (XNMath.CirclesIntersect(light.BoundingCircle(), shotExplosionCircle))
                {
                  light.Hit(XNMath.GetDirection(projectile.Position, light.Position));
                }
              }
            }
          }
          foreach (XNPool<SpinningBlade>.Node bladeNode in area.SpinningBlades.ActiveNodes)
          {
            SpinningBlade blade = bladeNode.Item;
            if (XNMath.CirclesIntersect(blade.BoundingCircle(), shotExplosionCircle))
            {
              blade.Hit(XNMath.GetDirection(projectile.Position, blade.Position));
            }
          }
          if (XNMath.CirclesIntersect(BoundingCircle(), shotExplosionCircle))
          {
            Hit(10, XNMath.GetDirection(projectile.Position, Position), false);
          }

          if (Abilities.Contains(PlayerAbilities.Kaboom))
          {
            projShockwaveParticles.Add(projectile.Position, Color.White, Color.Blue);
          }
          else
          {
            projShockwaveSmallParticles.Add(projectile.Position, Color.White, Color.Blue);
          }
          XNSound.Play(explodeSound, 1.0f, 0.0f, projectile.Position, area.Camera.Position);
          GameplayScreen.Instance.Shake(PlayerIndex, 5, TimeSpan.FromMilliseconds(100.0));
          area.AddFloorImpact(projectile.Position);

          // Next(50) returns 0 to 49, so about one explosion in 50 spawns a neutral wisp.
          if (XNMath.Random.Next(50) == 1)
          {
            area.SpawnWisp(Wisp.WispType.Neutral, projectile.Position, projectile.Section);
          }

          projectiles.FlagForReturn(projectileNode);
        }
        else if (projectile.State != Projectile.ProjectileState.Stopped)
        {
          // Blocked is the starting value, meaning nothing was struck. Only a projectile in the
          // Active state damages enemies. The enemy loop does not break, so overlapping enemies
          // are all hit and the last one's result stands.
          HitResult result = HitResult.Blocked;
          for (int i = 0; i < Enemy.AllEnemies.Count; i++)
          {
            Enemy enemy = Enemy.AllEnemies[i];
            if (enemy.State == Enemy.EnemyState.Active)
            {
              if (XNMath.CirclesIntersect(enemy.BoundingCircle(), projectile.BoundingCircle()))
              {
                if (projectile.State == Projectile.ProjectileState.Active)
                {
                  int addedBounceForce = (projectile.Type == Projectile.ProjectileType.Timed ? 20 : 10);
                  if (Rage)
                  {
                    result = enemy.Hit(projectile.Strength * 2, projectile.Direction, addedBounceForce, new StatusEffects());
                  }
                  else
                  {
                    result = enemy.Hit(projectile.Strength, projectile.Direction, addedBounceForce, new StatusEffects());
                  }
                  // Timed shots always bounce off enemies, whatever Hit returned, and push harder
                  // (20 against 10).
                  if (projectile.Type == Projectile.ProjectileType.Timed)
                  {
                    result = HitResult.Deflected;
                  }
                }
              }
            }
          }
          // Blades, containers and lights are checked only while nothing has returned Hit. A timed
          // shot that reaches a blade or light is set to TimeUp, so it explodes in the next pass.
          if (result != HitResult.Hit)
          {
            foreach (XNPool<SpinningBlade>.Node bladeNode in area.SpinningBlades.ActiveNodes)
            {
              SpinningBlade blade = bladeNode.Item;
              if (XNMath.CirclesIntersect(blade.BoundingCircle(), projectile.BoundingCircle()))
              {
                blade.Hit(projectile.Direction);
                result = HitResult.Hit;
                if (projectile.Type == Projectile.ProjectileType.Timed)
                {
                  projectile.State = Projectile.ProjectileState.TimeUp;
                  break;
                }
                else
                {
                  break;
                }
              }
            }
          }
          if (result != HitResult.Hit)
          {
            foreach (XNPool<Container>.Node containerNode in area.Containers.ActiveNodes)
            {
              Container container = containerNode.Item;
              if (container.State == Container.ContainerState.Closed)
              {
                if (XNMath.CirclesIntersect(container.BoundingCircle(), projectile.BoundingCircle()))
                {
                  // Containers always take 1 damage from a projectile, whatever its strength.
                  // Timed shots bounce off them and other shots stop.
                  container.Hit(1, projectile.Direction, false);
                  if (projectile.Type == Projectile.ProjectileType.Timed)
                  {
                    result = HitResult.Deflected;
                    break;
                  }
                  else
                  {
                    result = HitResult.Hit;
                    break;
                  }
                }
              }
            }
          }
          if (result != HitResult.Hit)
          {
            foreach (XNPool<Light>.Node lightNode in area.Lights.ActiveNodes)
            {
              Light light = lightNode.Item;
              if (light.Type != LightType.Spot)
              {
                if (!light.Destroyed)
                {
                  if (XNMath.CirclesIntersect(lightNode.Item.CollisionCircle, projectile.BoundingCircle()))
                  {
                    light.Hit(projectile.Direction);
                    if (projectile.Type == Projectile.ProjectileType.Timed)
                    {
                      projectile.State = Projectile.ProjectileState.TimeUp;
                    }
                    result = HitResult.Hit;
                    break;
                  }
                }
              }
            }
          }
          if (result == HitResult.Deflected)
          {
            // A deflection reverses the path with up to 0.5 radians of random spread. A shot
            // moving at angle a leaves at between a+π−0.5 and a+π+0.5. Timed shots also slow to
            // 60% of their speed.
            float angle = XNMath.AngleFromDirection(-projectile.Direction);
            minAngle = angle - 0.5f;
            maxAngle = angle + 0.5f;
            angle = XNMath.RandomBetween(minAngle, maxAngle);

            projectile.Direction = XNMath.DirectionFromAngle(angle);
            projectile.Rotation = angle;
            if (projectile.Type == Projectile.ProjectileType.Timed)
            {
              projectile.Speed *= 0.6f;
            }
          }
          // Only untimed projectiles are removed on impact. Timed ones stay until they time out or
          // are set to TimeUp.
          if (result == HitResult.Hit && projectile.Type != Projectile.ProjectileType.Timed)
          {
            projectiles.FlagForReturn(projectileNode);
          }
        }
      }
      projectiles.ReturnAllFlagged();

      if (State == PlayerState.Active)
      {
        // A fleeing player cannot pick up weapons. Betty is collected only if the ability is
        // owned.
        if (!flee)
        {
          if (!HasSword)
          {
            if (sword.Stopped)
            {
              if (Vector2.Distance(Position, sword.Position) < 35)
              {
                PickupSword();
              }
            }
          }
          if (Abilities.Contains(PlayerAbilities.Betty))
          {
            if (!HasBetty)
            {
              if (betty.Stopped)
              {
                if (Vector2.Distance(Position, betty.Position) < 35)
                {
                  PickupBetty();
                }
              }
            }
          }
        }

        // While the chest follows, stopped treasure within 100 units of the player is pulled
        // toward the chest. The amount passed to Move is (1 − distance × 0.01) × ms ÷ (rarity
        // index + 1). At distance 40 over 16 ms, index 0 gives 9.6 and index 2 gives 3.2. Treasure
        // within 30 units of the chest is collected.
        if (ChestIsFollowing)
        {
          foreach (XNPool<TreasureItem>.Node treasureNode in Treasure.AllTreasure.ActiveNodes)
          {
            TreasureItem treasure = treasureNode.Item;
            float distance = Vector2.Distance(Position, treasure.Position);
            if (treasure.Stopped && distance < 100)
            {
              treasure.Move(XNMath.GetDirection(treasure.Position, Chest.Position), (1.0f - (distance * 0.01f)) * elapsed.Milliseconds / (((int)treasure.Rarity + 1)));

              if (Vector2.Distance(Chest.Position, treasure.Position) < 30)
              {
                Collect(treasureNode.Item.Rarity, treasureNode.Item.Value);
                Treasure.AllTreasure.FlagForReturn(treasureNode);
              }
            }
          }
          Treasure.AllTreasure.ReturnAllFlagged();
        }

        foreach (XNPool<Pickup>.Node pickupNode in Pickup.AllPickups.ActiveNodes)
        {
          if (pickupNode.Item.Stopped)
          {
            if (Vector2.Distance(Position, pickupNode.Item.Position) < 40)
            {
              Collect(pickupNode.Item.Type);
              Pickup.AllPickups.FlagForReturn(pickupNode);
            }
          }
        }
        Pickup.AllPickups.ReturnAllFlagged();

        // A charge damages at most one new enemy per frame, since the loop breaks on the first
        // hit, using the 20-unit collision circle. A killed enemy is not added to the hit list.
        if (Chest.Charging)
        {
          for (int i = 0; i < Enemy.AllEnemies.Count; i++)
          {
            Enemy enemy = Enemy.AllEnemies[i];
            if (enemy.State == Enemy.EnemyState.Active)
            {
              if (!enemyHitList.Contains(enemy))
              {
                if (XNMath.CirclesIntersect(enemy.BoundingCircle(), CollisionCircle))
                {
                  if (Rage)
                  {
                    enemy.Hit(strengthCharge * 2, direction, 10.0f, new StatusEffects());
                  }
                  else
                  {
                    enemy.Hit(strengthCharge, direction, 10.0f, new StatusEffects());
                  }
                  if (enemy.State == Enemy.EnemyState.Dead)
                  {
                    break;
                  }
                  enemyHitList.Add(enemy);
                  break;
                }
              }
            }
          }
        }

        // Hazards are ignored during post-hit invulnerability. Fires are skipped while dashing.
        if (!invulnerable)
        {
          if (!Chest.Charging)
          {
            foreach (XNPool<Fire>.Node fireNode in Fires.AllFires.ActiveNodes)
            {
              Fire fire = fireNode.Item;
              if (fire.Section == Section)
              {
                if (BaseRectangle().Intersects(fire.BoundingRectangle()))
                {
                  // In the player's section, overlapping fire applies the StatusEffects(true,
                  // false, false) value outside the chest, while the chest instead puts the fire
                  // out by returning it to the pool.
                  if (!InChest)
                  {
                    SetStatusEffects(new StatusEffects(true, false, false));
                  }
                  else
                  {
                    Fires.AllFires.FlagForReturn(fireNode);
                  }
                }
              }
            }
            Fires.AllFires.ReturnAllFlagged();
          }

          if (!InChest)
          {
            foreach (XNPool<Projectile>.Node projectileNode in WallShooter.Projectiles.ActiveNodes)
            {
              if (Vector2.Distance(Position, projectileNode.Item.Position) <= 30)
              {
                // Force 5 is below Hit's drop threshold of 10, so shooter bolts cost a life but
                // never knock a weapon loose.
                Hit(5, projectileNode.Item.Direction, true);
                WallShooter.Projectiles.FlagForReturn(projectileNode);
              }
            }
            WallShooter.Projectiles.ReturnAllFlagged();

            if (!InChest)
            {
              // Only the first wall spikes in the player's section are considered, and the loop
              // stops there either way. Contact is decided by section and DamageOnContact, not by
              // distance, and the push is opposite the spikes' facing.
              foreach (XNPool<WallSpikes>.Node spikesNode in area.SpikesWall.ActiveNodes)
              {
                WallSpikes spikes = spikesNode.Item;
                if (spikes.Section == Section)
                {
                  int damage = spikes.DamageOnContact;
                  if (damage > 0)
                  {
                    Hit(20, -XNMath.DirectionFromAngle(spikes.Rotation), true);
                    break;
                  }
                  else
                  {
                    break;
                  }
                }
              }
            }
          }

          // Floor spikes are checked even inside the chest, and the force-20 Hit then ejects the
          // player and can drop a weapon.
          foreach (XNPool<FloorSpikes>.Node spikesNode in area.SpikesFloor.ActiveNodes)
          {
            FloorSpikes spikes = spikesNode.Item;
            if (spikes.Section == Section)
            {
              int damage = spikes.DamageOnContact;
              if (damage > 0)
              {
                Hit(20, XNMath.GetDirection(spikes.Position, Position), true);
                break;
              }
              else
              {
                break;
              }
            }
          }
        }
      }
    }

    /// <summary>
    /// Records the direction before applying, so a later flee or dash reads it.
    /// </summary>
    public void SetStatusEffects(StatusEffects effects, Vector2 direction)
    {
      this.direction = direction;
      SetStatusEffects(effects);
    }

    /// <summary>
    /// Skipped in mayhem and while the bonus invincibility is active, but not during post-hit
    /// invulnerability. Only newly gained effects trigger reactions. A daze alone starts a
    /// 0.2-second flee. A daze that arrives with new poison lasts 5 seconds, otherwise 0.5. Any new
    /// effect ejects the player from the chest.
    /// </summary>
    public void SetStatusEffects(StatusEffects effects)
    {
      if (!mayhem && !invincible)
      {
        StatusEffects difference = Effects.Add(effects);
        bool changed = false;
        if (difference.Fire)
        {
          changed = true;
          fireWarning = true;
          // Zeroed here so the standstill check in HandleInput measures time from the moment fire
          // was gained.
          fireTime = TimeSpan.Zero;
          if (!shownFireSplash)
          {
            GameplayScreen.Instance.ShowFireScreen();
            shownFireSplash = true;
          }
          XNSound.Play(fireSound, 1.0f, 0.0f, Position, area.Camera.Position);
        }
        if (difference.Poison)
        {
          changed = true;
          poisonTime = TimeSpan.FromSeconds(5.0);
        }
        if (difference.Dazed)
        {
          if (!difference.Fire && !difference.Poison)
          {
            flee = true;
            fleeTime = TimeSpan.FromSeconds(0.2d);
          }
          if (difference.Poison)
          {
            dazedTime = TimeSpan.FromSeconds(5.0);
          }
          else
          {
            dazedTime = TimeSpan.FromSeconds(0.5);
          }
          changed = true;
        }
        if (changed)
        {
          if (InChest)
          {
            if (difference.Fire || difference.Poison || difference.Dazed)
            {
              ExitChest();
            }
          }
          XNInput.Rumble(PlayerIndex, TimeSpan.FromMilliseconds(100.0), 0.5f);
        }
      }
    }

    /// <summary>
    /// Applies one pickup. Ability pickups add to the set, play the ability sound and show
    /// acquisition screens numbered 1 to 12 in enum order. Some also change stats, and Betty also
    /// arms the player and ends hardcore.
    /// </summary>
    public void Collect(PickupType type)
    {
      switch (type)
      {
        case PickupType.Key:
          // Outside the first area, a key spawns 1 to 3 Blob4s, since Next(3) gives 0 to 2. The
          // Key animation is set before HasKey, because SetAnimation ignores every call once
          // HasKey is set. Taking the key also forces the player out of the chest.
          if (area.Type != Area.AreaType.First)
          {
            area.SpawnBlob4s(XNMath.Random.Next(3) + 1);
          }
          aiming = false;
          SetAnimation(PlayerAnimations.Key);
          HasKey = true;
          InChest = false;
          keySound.Play();
          break;
        case PickupType.GoldKey:
          // Capped at 10 keys. The first key gets its own screen.
          GoldKeys = MathHelper.Min(GoldKeys + 1, 10);
          if (GoldKeys == 1)
          {
            GameplayScreen.Instance.ShowFirstGoldKeyAcquiredScreen();
          }
          else
          {
            GameplayScreen.Instance.ShowGoldKeyAcquiredScreen();
          }
          goldKeySound.Play();
          break;
        case PickupType.Heart:
          Lives++;
          // A heart beyond 20 lives leaves Lives at 20 and is converted into a rare treasure of
          // value 1 at a random spot around the section centre. Both offsets use the section
          // width.
          if (Lives > 20)
          {
            Lives = 20;
            Vector2 position = Section.Position + new Vector2(XNMath.Random.Next(-Section.Width / 2, Section.Width / 2), XNMath.Random.Next(-Section.Width / 2, Section.Width / 2));
            area.AddFlash(position, new Vector2(1), Color.White);
            Treasure.Add(TreasureItem.ItemRarity.Rare, 1, position, 0, MathHelper.TwoPi, area, Section);
            CollectSurplus(0);
          }
          else
          {
            FloatingTexts.Add(new Vector2(Position.X, Position.Y - 20.0f), 0.7f, Color.White, "Extra Life", FloatingTextStyle.None);
          }
          if (Lives > LivesCollected)
          {
            LivesCollected = Lives;
          }
          lifeSound.Play();
          break;
        case PickupType.Betty:
          Abilities.Add(PlayerAbilities.Betty);
          HasBetty = true;
          Hardcore = false;
          newAbilitySound.Play();
          GameplayScreen.Instance.ShowAbilityAcquiredScreen(1);
          break;
        case PickupType.Heartbreaker:
          Abilities.Add(PlayerAbilities.Heartbreaker);
          newAbilitySound.Play();
          GameplayScreen.Instance.ShowAbilityAcquiredScreen(2);
          break;
        case PickupType.Houdini:
          Abilities.Add(PlayerAbilities.Houdini);
          newAbilitySound.Play();
          GameplayScreen.Instance.ShowAbilityAcquiredScreen(3);
          break;
        case PickupType.Dash:
          Abilities.Add(PlayerAbilities.Dash);
          newAbilitySound.Play();
          GameplayScreen.Instance.ShowAbilityAcquiredScreen(4);
          break;
        case PickupType.Slash:
          Abilities.Add(PlayerAbilities.Slash);
          newAbilitySound.Play();
          GameplayScreen.Instance.ShowAbilityAcquiredScreen(5);

          strengthSword = 5;
          radiusSword = 45;

          break;
        case PickupType.Toasty:
          Abilities.Add(PlayerAbilities.Toasty);
          newAbilitySound.Play();
          GameplayScreen.Instance.ShowAbilityAcquiredScreen(6);
          break;
        case PickupType.Kaboom:
          Abilities.Add(PlayerAbilities.Kaboom);
          newAbilitySound.Play();
          GameplayScreen.Instance.ShowAbilityAcquiredScreen(7);

          radiusShotExplosion = 150;

          break;
        case PickupType.Scatter:
          Abilities.Add(PlayerAbilities.Scatter);
          newAbilitySound.Play();
          GameplayScreen.Instance.ShowAbilityAcquiredScreen(8);
          break;
        case PickupType.Knives:
          Abilities.Add(PlayerAbilities.Knives);
          newAbilitySound.Play();
          GameplayScreen.Instance.ShowAbilityAcquiredScreen(9);
          break;
        case PickupType.Voodoo:
          Abilities.Add(PlayerAbilities.Voodoo);
          newAbilitySound.Play();
          GameplayScreen.Instance.ShowAbilityAcquiredScreen(10);
          break;
        case PickupType.Fireproof:
          Abilities.Add(PlayerAbilities.Fireproof);
          newAbilitySound.Play();
          GameplayScreen.Instance.ShowAbilityAcquiredScreen(11);
          break;
        case PickupType.IronGrip:
          Abilities.Add(PlayerAbilities.IronGrip);
          newAbilitySound.Play();
          GameplayScreen.Instance.ShowAbilityAcquiredScreen(12);
          
          break;
      }
    }

    public void EnableRage()
    {
      Rage = true;
      // Adds time, so collecting Rage twice before it expires gives 60 seconds. EnableLucky works
      // the same way.
      rageTime += TimeSpan.FromSeconds(30.0);
      newAbilitySound.Play();
    }

    public void EnableLucky()
    {
      Lucky = true;
      luckyTime += TimeSpan.FromSeconds(30.0);
      newAbilitySound.Play();
    }

    public void EnableInvincibility()
    {
      invincible = true;
      // Restarts at 30 seconds rather than adding time.
      invincibleTime = TimeSpan.FromSeconds(30.0);
    }

    /// <summary>
    /// Clears the flags only. The stored rage and luck times stay, and the next Enable call adds
    /// onto them.
    /// </summary>
    public void DisableBonuses()
    {
      Rage = false;
      Lucky = false;
      invincible = false;
    }

    /// <summary>
    /// The force parameter decides weapon dropping, while the force field is the knockback
    /// strength. An unprotected hit sets a ±0.5-radian spread around the direction, or the full
    /// circle when the direction is zero, and grants two seconds of invulnerability. A protected
    /// hit only applies 0.4 knockback and a lighter rumble.
    /// </summary>
    public void Hit(int force, Vector2 direction, bool damage)
    {
      if (!invulnerable && !invincible)
      {
        if (direction != Vector2.Zero)
        {
          float angle = XNMath.AngleFromDirection(direction);
          minAngle = angle - 0.5f;
          maxAngle = angle + 0.5f;
        }
        else
        {
          minAngle = 0;
          maxAngle = MathHelper.TwoPi;
        }
        hitDirection = direction;
        this.force = 1;
        invulnerableTime = TimeSpan.FromSeconds(2.0);
        invulnerable = true;
        damaged = damage;
        if (!mayhem)
        {
          if (damage)
          {
            Lives--;
            hitSound.Play();
            // Death is checked only at exactly zero. The corpse takes a random rotation within the
            // hit spread.
            if (Lives == 0)
            {
              State = PlayerState.Dead;
              dead.Position = Position;
              dead.Rotation = XNMath.RandomBetween(minAngle, maxAngle);
              GameplayScreen.Instance.Flash(Color.Red);
              XNMusic.Instance.Stop(true);
              deadSound.Play();
            }
          }
          // Force 10 or more drops the key or weapon. Spikes (20) and the player's own explosion
          // (10) qualify, but shooters (5) and Voodoo (1) do not.
          if (force >= 10)
          {
            DropCurrentPlayerDrop(minAngle, maxAngle);
          }
          if (InChest)
          {
            ExitChest();
          }
          // A hit while the fire warning is set starts the same two-second flee as standing still
          // on fire.
          if (fireWarning && !Abilities.Contains(PlayerAbilities.Fireproof))
          {
            fireWarning = false;
            flee = true;
            fleeTime = TimeSpan.FromSeconds(2.0);
            fireTime = TimeSpan.FromSeconds(2.0);
            this.direction = XNMath.DirectionFromAngle(XNMath.RandomBetween(0, MathHelper.TwoPi));
            DropCurrentPlayerDrop(0.0f, MathHelper.TwoPi);
          }
        }
        else
        {
          if (damage)
          {
            // In mayhem a damaging hit lowers MayhemLevel by one, not below 0, and restarts
            // survivalTime. No life is lost.
            area.MayhemLevel = MathHelper.Max(area.MayhemLevel - 1, 0);
            survivalTime = TimeSpan.Zero;
          }
        }

        XNInput.Rumble(PlayerIndex, TimeSpan.FromMilliseconds(100.0), 0.5f);
      }
      else
      {
        hitDirection = direction;
        this.force = 0.4f;

        XNInput.Rumble(PlayerIndex, TimeSpan.FromMilliseconds(50.0), 0.25f);
      }
    }

    /// <summary>
    /// Drops one thing. A carried key always goes first and alone. Otherwise, with IronGrip and
    /// while alive, Next(3) &gt; 0 keeps the weapon two times in three. Aiming drops Betty, and
    /// otherwise the sword is dropped. Losing a weapon closes an open exit, and the warning screen
    /// is shown once, not after death.
    /// </summary>
    private void DropCurrentPlayerDrop(float minAngle, float maxAngle)
    {
      if (HasKey)
      {
        Pickup.Add(PickupType.Key, Position, minAngle, maxAngle, area, Section);
        HasKey = false;
        if (HasSword)
        {
          SetAnimation(PlayerAnimations.Walk);
        }
        else
        {
          SetAnimation(PlayerAnimations.WalkNoWeapon);
        }
      }
      else
      {
        if (Abilities.Contains(PlayerAbilities.IronGrip) && State != PlayerState.Dead)
        {
          if (XNMath.Random.Next(3) > 0)
          {
            return;
          }
        }
        if (aiming)
        {
          if (HasBetty)
          {
            if (HasSword)
            {
              SetAnimation(PlayerAnimations.Walk);
            }
            else
            {
              SetAnimation(PlayerAnimations.WalkNoWeapon);
            }
            betty.Initialise(Position, minAngle, maxAngle, area, Section);
            HasBetty = false;
            aiming = false;
            if (area.ExitOpen)
            {
              area.CloseExit();
            }
            if (!shownWeaponDroppedSplash)
            {
              if (State != PlayerState.Dead)
              {
                GameplayScreen.Instance.ShowWeaponDroppedScreen();
                shownWeaponDroppedSplash = true;
              }
            }
          }
        }
        else if (HasSword)
        {
          SetAnimation(PlayerAnimations.WalkNoWeapon);
          sword.Initialise(Position, minAngle, maxAngle, area, Section);
          HasSword = false;
          swordActive = false;
          swordAttack = false;
          if (area.ExitOpen)
          {
            area.CloseExit();
          }
          if (!shownWeaponDroppedSplash)
          {
            if (State != PlayerState.Dead)
            {
              GameplayScreen.Instance.ShowWeaponDroppedScreen();
              shownWeaponDroppedSplash = true;
            }
          }
        }
      }
    }

    /// <summary>
    /// The exit reopens when the player either has never owned Betty or is already holding it,
    /// matching HasAllPlayerDrops.
    /// </summary>
    private void PickupSword()
    {
      if (!HasSword)
      {
        SetAnimation(PlayerAnimations.Walk);
        HasSword = true;
        reloadSound.Play(0.5f, 0, 0);
        resetSwordTime = TimeSpan.Zero;
        if (!shownSwordSplash)
        {
          GameplayScreen.Instance.ShowSwordControlsScreen();
          shownSwordSplash = true;
        }
        if (!Abilities.Contains(PlayerAbilities.Betty) || HasBetty)
        {
          area.OpenExit(false);
        }
      }
    }

    /// <summary>
    /// The exit reopens only if the sword is already held.
    /// </summary>
    private void PickupBetty()
    {
      if (!HasBetty)
      {
        HasBetty = true;
        reloadSound.Play(0.5f, 0, 0);
        resetBettyTime = TimeSpan.Zero;
        if (HasSword)
        {
          area.OpenExit(false);
        }
      }
    }

    /// <summary>
    /// Ignored while a key is carried, so the key animation persists until DropCurrentPlayerDrop
    /// clears HasKey.
    /// </summary>
    private void SetAnimation(PlayerAnimations animation)
    {
      if (!HasKey)
        SetAnimation((int)animation);
    }

    /// <summary>
    /// Unit direction from the given point toward the shared player.
    /// </summary>
    public static Vector2 GetDirection(Vector2 position)
    {
      return XNMath.GetDirection(position, PlayerOne.Position);
    }

    public Circle CollisionCircle
    {
      get
      {
        return new Circle(Position, 20.0f);
      }
    }

    /// <summary>
    /// The sword circle is pushed 20 units toward the facing side, or 30 units when facing front
    /// (downward). An unknown view centres it on the player.
    /// </summary>
    public Circle SwordCollisionCircle
    {
      get
      {
        switch (View)
        {
          case SpriteView.Back:
            return new Circle(new Vector2(Position.X, Position.Y - 20), radiusSword);
          case SpriteView.Right:
            return new Circle(new Vector2(Position.X + 20, Position.Y), radiusSword);
          case SpriteView.Front:
            return new Circle(new Vector2(Position.X, Position.Y + 30), radiusSword);
          case SpriteView.Left:
            return new Circle(new Vector2(Position.X - 20, Position.Y), radiusSword);
        }
        return new Circle(Position, radiusSword);
      }
    }

    /// <summary>
    /// Radians clockwise from up, the same convention SetView(float) uses in degrees: back 0, right
    /// π/2, front π, left 3π/2.
    /// </summary>
    public float LookAngle
    {
      get
      {
        switch (View)
        {
          case SpriteView.Back:
            return 0;
          case SpriteView.Right:
            return MathHelper.PiOver2;
          case SpriteView.Front:
            return MathHelper.Pi;
          case SpriteView.Left:
            return MathHelper.PiOver2 + MathHelper.Pi;
        }
        return 0;
      }
    }

    public bool Invincible
    {
      get
      {
        return (invincible || invulnerable);
      }
    }

    /// <summary>
    /// First and Champion areas always count as fully armed. Elsewhere the player needs the sword,
    /// and Betty too once the ability is owned.
    /// </summary>
    public bool HasAllPlayerDrops
    {
      get
      {
        if (area.Type != Area.AreaType.First && area.Type != Area.AreaType.Champion)
        {
          if (Abilities.Contains(PlayerAbilities.Betty))
          {
            return (HasSword && HasBetty);
          }
          else
          {
            return HasSword;
          }
        }
        else
        {
          return true;
        }
      }
    }

    /// <summary>
    /// Lights the player while Effects.Fire is set, and lights every timed shot.
    /// </summary>
    public void DrawLightMask(SpriteBatch batch)
    {
      if (Effects.Fire)
      {
        fireLightMask.Position = Position;
        fireLightMask.Draw(batch);
      }

      foreach (XNPool<Projectile>.Node projectileNode in projectiles.ActiveNodes)
      {
        if (projectileNode.Item.Type == Projectile.ProjectileType.Timed)
        {
          fireLightMask.Position = projectileNode.Item.Position;
          fireLightMask.Draw(batch);
        }
      }
    }

    /// <summary>
    /// Draws in this order: dropped weapons (not in mayhem, and no floor sword in the first area),
    /// the chest, mini chests, then either the normal scene or the start sequence, then the control
    /// hints in the first area. The player sprite, shadow and crosshair are hidden while in the
    /// chest.
    /// </summary>
    public override void Draw(TimeSpan elapsed, SpriteBatch batch)
    {
      if (!mayhem)
      {
        if (!HasSword)
        {
          if (area.Type != Area.AreaType.First)
          {
            sword.Draw(batch);
          }
        }
        if (Abilities.Contains(PlayerAbilities.Betty))
        {
          if (!HasBetty)
          {
            betty.Draw(batch);
          }
        }
      }
      if (ChestIsFollowing)
      {
        Chest.Draw(elapsed, batch);
      }
      foreach (XNPool<MiniChest>.Node miniChestNode in miniChests.ActiveNodes)
      {
        miniChestNode.Item.Draw(batch);
      }
      if (!Starting)
      {
        if (swordActive && Abilities.Contains(PlayerAbilities.Slash))
        {
          swordSlash.Scale += new Vector2(2.5f * (float)elapsed.TotalSeconds);
          swordSlash.Draw(batch);
        }
        projSmokeParticles.Draw(batch);
        projParticles.Draw(batch);
        projShockwaveParticles.Draw(batch);
        projShockwaveSmallParticles.Draw(batch);
        dustParticles.Draw(batch);
        bloodParticles.Draw(batch);
        foreach (XNPool<Projectile>.Node projectileNode in projectiles.ActiveNodes)
        {
          projectileNode.Item.Draw(batch);
        }
        if (State == PlayerState.Active)
        {
          if (!InChest)
          {
            shadow.Position = new Vector2(Position.X, Position.Y + 23);
            shadow.Draw(batch);
            if (stopped)
            {
              base.Draw(TimeSpan.Zero, batch);
            }
            else
            {
              base.Draw(elapsed, batch);
            }
            if (aiming)
            {
              crosshairs.Draw(batch);
            }
          }
        }
        else if (State == PlayerState.Dead)
        {
          dead.Draw(batch);
        }
        fireParticles.Draw(batch);
        poisonParticles.Draw(batch);
        rageParticles.Draw(batch);
        luckyParticles.Draw(batch);
        invincibleParticles.Draw(batch);
        if (Effects.Dazed)
        {
          dazed.Draw(batch);
        }
      }
      else
      {
        // During the start sequence the shadow appears only after startKO finishes, and the dazed
        // sprite always shows.
        if (startKO.AnimationController.IsFinished)
        {
          shadow.Position = new Vector2(Position.X, Position.Y + 23);
          shadow.Draw(batch);
        }
        startKO.Draw(elapsed, batch);
        dazed.Draw(batch);
        if (drawChest)
        {
          Chest.Draw(elapsed, batch);
        }
      }
      if (area.Type == Area.AreaType.First)
      {
        if (!Starting)
        {
          controls.Draw(batch);
        }
      }
    }

    /// <summary>
    /// A 23 × 23 box spanning x − 11 to x + 12, starting at the player's y and extending downward.
    /// HandleCollisions tests it against fires.
    /// </summary>
    public override RectangleF BaseRectangle()
    {
      return new RectangleF(Position.X - 11, Position.Y, 23, 23);
    }
  }
}
