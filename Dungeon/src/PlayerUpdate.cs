/*
 * Per-frame player logic of the partial Player class: placing the player when an area begins,
 * moving, collecting treasure and the frame update. SetArea resets the per-area state and sets up
 * either the doorway walk or the knocked-out start. Update drives the doorway walk, knock-back,
 * fleeing and the chest charge through Move. Move applies the walls, containers and chest, and
 * starts the exit walk by calling area.Next. Update also counts down effects, bonuses and
 * cooldowns, handles death and runs collisions unless Starting, then moves the chest, particles
 * and camera. The delay field serves both the start-up wait and the game-over wait.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using XN;

namespace Dungeon
{
  public partial class Player
  {
    /// <summary>
    /// Places the player at the area's entrance: walking in through its doorway if it has one, or standing in
    /// its first section. In the first area the player starts knocked out; a player that died gets up again.
    /// </summary>
    public void SetArea(Area area, bool inChest)
    {
      // Section and Position are set first so the doorway and chest placement below start from the
      // entrance section's centre.
      this.area = area;
      Section = area.EntranceSection;
      Position = Section.Position;

      // Only a dead player is revived with 5 lives and loses their bonuses; a living one keeps
      // their lives across areas.
      if (State == PlayerState.Dead)
      {
        State = PlayerState.Active;
        Lives = 5;
        DisableBonuses();
      }
      // Per-area flags and timers are cleared so nothing carries over from the last area; delay
      // must be zero for the knocked-out wait in Update.
      Effects = new StatusEffects();
      fireWarning = false;
      flee = false;
      force = 0;
      invulnerable = false;
      swordActive = false;
      swordAttack = false;
      aiming = false;
      HasKey = false;
      SetAnimation(HasSword ? PlayerAnimations.Walk : PlayerAnimations.WalkNoWeapon);
      Chest.Charging = false;
      onTrapdoor = false;
      onChest = false;
      onGoldChest = false;
      delay = TimeSpan.Zero;

      exitingArea = false;
      enteringArea = area.HasEntrance;
      moveToPoint = enteringArea;
      if (enteringArea)
      {
        // The doorway lies along the section's rotation. The player starts one section width out
        // that way and faces inward; e.g. a width of 100 gives a 100-unit walk to the centre.
        Vector2 inwards = -XNMath.DirectionFromAngle(Section.Rotation);
        fromPoint = Section.Position - inwards * Section.Width;
        toPoint = Section.Position;
        moveAmount = 0;
        Position = fromPoint;
        SetView(MathHelper.ToDegrees(XNMath.AngleFromDirection(inwards)));
      }
      // The entrance walk in Update recomputes stopped each frame until the walk ends.
      stopped = true;

      InChest = false;
      if (inChest)
      {
        EnterChest();
      }
      // Placed after the doorway offset and EnterChest, so the chest starts wherever the player
      // finally stands.
      Chest.Position = Position;

      // Weapons left behind lie at the exit of the next area
      if (!mayhem && area.Type != Area.AreaType.First)
      {
        // A sword the player doesn't hold is placed at the exit section's centre; Betty likewise,
        // and only when that ability is owned.
        if (!HasSword)
        {
          sword.Initialise(area.ExitSection.Position, area, area.ExitSection);
        }
        if (Abilities.Contains(PlayerAbilities.Betty) && !HasBetty)
        {
          betty.Initialise(area.ExitSection.Position, area, area.ExitSection);
        }
      }

      // The knocked-out start happens only in the First area outside mayhem; startKO is stopped
      // and dazed placed 30 above the player.
      Starting = !mayhem && area.Type == Area.AreaType.First;
      if (Starting)
      {
        startingStage = 0;
        startKO.Stop();
        startKO.Position = Position;
        dazed.Position = new Vector2(Position.X, Position.Y - 30);
      }

      // The camera snaps straight to the player.
      cameraStickOffset = Vector2.Zero;
      Camera.Position = Position;
    }

    private void ExitChest()
    {
      InChest = false;
    }

    /// <summary>
    /// Adds treasure to the chest's score.
    /// </summary>
    public void Collect(TreasureItem.ItemRarity rarity, int value)
    {
      Chest.Score += value;
      // Normal treasure plays the coin sound through PlayIfFinished with the stored instance;
      // every other rarity plays treasureSound.
      if (rarity == TreasureItem.ItemRarity.Normal)
      {
        coinSoundInstance = XNSound.PlayIfFinished(coinSoundInstance, "coin", 0.5f, 0.0f, Chest.Position, area.Camera.Position);
      }
      else
      {
        treasureSound.Play();
      }
    }

    /// <summary>
    /// Takes what is left over when the player can hold no more (a heart past 20 lives): its value goes to
    /// the chest's score.
    /// </summary>
    public void CollectSurplus(int value)
    {
      Chest.Score += value;
      FloatingTexts.Add(new Vector2(Position.X, Position.Y - 20.0f), 0.7f, Color.White, "Surplus", FloatingTextStyle.None);
    }

    /// <summary>
    /// Moves the player through the area (Area.Move keeps it off the walls), against containers and the chest.
    /// Walking into the open exit takes it: the player walks out and the area goes on to the next.
    /// </summary>
    public void Move(Vector2 amount)
    {
      // A zero amount changes nothing, not even the view or stopped.
      if (amount != Vector2.Zero)
      {
        float angle = XNMath.AngleFromDirection(amount);
        if (aiming)
        {
          // While aiming, walking also turns the shot direction.
          shootAngle = angle;
        }
        SetView(MathHelper.ToDegrees(angle));
        stopped = false;

        Vector2 position = Position;
        Vector2 moveDirection = Vector2.Normalize(amount);
        // area.Move may change the section, position and direction by reference. The returned
        // direction becomes the flee direction, so fleeing follows the deflected path.
        area.Move(ref Section, ref position, ref moveDirection, amount.Length());
        Position = position;
        if (flee)
        {
          direction = moveDirection;
        }

        // Each closed container pushes the player back out along a single axis; open ones don't
        // block.
        foreach (XNPool<Container>.Node containerNode in area.Containers.ActiveNodes)
        {
          if (containerNode.Item.State == Container.ContainerState.Closed)
          {
            Position += XNMath.GetIntersectionDepthSingleAxis(BaseRectangle(), containerNode.Item.BaseRectangle());
          }
        }
        // The area's chest only blocks when it is in the player's section.
        if (area.HasChest && area.Chest.Section == Section)
        {
          Position += XNMath.GetIntersectionDepthSingleAxis(BaseRectangle(), area.Chest.BaseRectangle());
        }

        if (Section.Surface == SurfaceType.Water)
        {
          // The 50 ms ripple budget drops by elapsed seconds × distance × 0.2. At 0.016 s and 4.8
          // units per frame it drops about 15 ms, giving a ripple every fourth frame.
          particleDelay -= TimeSpan.FromSeconds(elapsedGameTime.TotalSeconds * amount.Length() * 0.2f);
          if (particleDelay.TotalSeconds <= 0)
          {
            Ripples.Add(new Vector2(Position.X, Position.Y + 20), 1);
            particleDelay = TimeSpan.FromMilliseconds(50);
          }
        }
        else if (Section.Surface == SurfaceType.Dust)
        {
          // Dust is added on every call that moves the player.
          dustParticles.Add(new Vector2(Position.X, Position.Y + 20), new Color(32, 27, 22), Color.MediumPurple);
        }

        // The exit is taken once the player is within 1 unit of the section's edge along the exit
        // direction; e.g. a width of 100 needs a projection of at least 49. exitingArea keeps this
        // from firing twice.
        if (!exitingArea && area.HasExit && area.ExitOpen && Section == area.ExitSection)
        {
          Vector2 exitDirection = XNMath.DirectionFromAngle(Section.Rotation);
          if (Vector2.Dot(Position - Section.Position, exitDirection) >= Section.Width / 2f - 1)
          {
            exitingArea = true;
            moveToPoint = true;
            fromPoint = Position;
            // The walk out ends one section width beyond the centre, and area.Next is called as
            // the walk begins.
            toPoint = Section.Position + exitDirection * Section.Width;
            moveAmount = 0;
            area.Next();
          }
        }
      }
    }

    /// <summary>
    /// Runs the player for one frame: the wake-up in the first area; the walk through a doorway, knock-back,
    /// fleeing and the chest's dash; status effects, bonuses and timers; the keyhole and what A would use;
    /// the collisions; the game over once dead; then the chest, projectiles, particles and camera.
    /// </summary>
    public override void Update(TimeSpan elapsed)
    {
      // Kept for Move, which scales the water ripples by it.
      elapsedGameTime = elapsed;
      float seconds = (float)elapsed.TotalSeconds;

      if (Starting)
      {
        // Knocked out, then getting up; the key the first area's keyhole takes falls beside the player
        delay += elapsed;
        // Stage 0 lies still for 2 s. Stage 1 plays the getting-up animation; when it finishes,
        // control returns and the key is dropped where the player lies.
        if (startingStage == 0)
        {
          if (delay.TotalSeconds >= 2.0)
          {
            startKO.Play(true);
            startingStage = 1;
          }
        }
        else if (startKO.AnimationController.IsFinished)
        {
          Starting = false;
          delay = TimeSpan.Zero;
          Pickup.Add(PickupType.Key, Position, 0.0f, MathHelper.TwoPi, area, Section);
        }
      }
      else if (State == PlayerState.Active)
      {
        if (moveToPoint)
        {
          // Progress grows by 0.3 units per ms over the walk's length; e.g. 100 units at 16 ms
          // frames gives 0.048 a frame, about 21 frames. The walk sets Position directly, so walls
          // don't apply.
          moveAmount = MathHelper.Min(moveAmount + 0.3f * elapsed.Milliseconds / Vector2.Distance(fromPoint, toPoint), 1.0f);
          Position = Vector2.Lerp(fromPoint, toPoint, moveAmount);
          SetView(MathHelper.ToDegrees(XNMath.AngleFromDirection(toPoint - fromPoint)));
          stopped = moveAmount >= 1.0f;
          if (stopped)
          {
            moveToPoint = false;
            enteringArea = false;
          }
        }

        if (force > 0)
        {
          // Knock-back moves force × 0.5 units per ms along hitDirection, and force decays by 5
          // per second; e.g. a force of 1 fades out in 0.2 s.
          Move(hitDirection * (force * 0.5f * elapsed.Milliseconds));
          force = MathHelper.Max(force - 5.0f * seconds, 0);
        }

        if (flee)
        {
          fleeTime -= elapsed;
          // Fleeing moves 0.3 units per ms along direction, which Move updates after each
          // deflection, until fleeTime runs out.
          Move(direction * (0.3f * elapsed.Milliseconds));
          if (fleeTime.TotalSeconds <= 0)
          {
            flee = false;
          }
        }

        if (Chest.Charging)
        {
          // chestForce falls by 100 per second; when it reaches zero, the charge and its spikes
          // end.
          Move(direction * (chestForce * 0.03f * elapsed.Milliseconds));
          chestForce -= 100.0f * seconds;
          if (chestForce <= 0)
          {
            Chest.Charging = false;
            Chest.SpikesActive = false;
          }
        }
        if (!ChestChargeReady)
        {
          chestChargeCooldown -= elapsed;
          if (chestChargeCooldown.TotalSeconds <= 0)
          {
            ChestChargeReady = true;
          }
        }

        // Status effects: on fire, keep moving or panic; poison and dazes wear off
        if (Effects.Fire)
        {
          // With fireWarning the fire timer counts up and ends at 2 s; without it, fireTime counts
          // down as the remaining burn.
          if (fireWarning)
          {
            fireTime += elapsed;
            if (fireTime.TotalSeconds >= 2.0)
            {
              fireWarning = false;
              Effects.Fire = false;
            }
          }
          else
          {
            fireTime -= elapsed;
            if (fireTime.TotalSeconds <= 0)
            {
              Effects.Fire = false;
            }
          }
          fireParticles.Add(Position);
        }
        if (Effects.Poison)
        {
          poisonTime -= elapsed;
          poisonParticles.Add(Position);
          if (poisonTime.TotalSeconds <= 0)
          {
            Effects.Poison = false;
          }
        }
        if (Effects.Dazed)
        {
          // The dazed sound plays once per daze; the flag is reset when the daze ends.
          if (!playedDazedSound)
          {
            dazedSound.Play();
            playedDazedSound = true;
          }
          dazed.Position = new Vector2(Position.X, Position.Y - 30);
          dazedTime -= elapsed;
          if (dazedTime.TotalSeconds <= 0)
          {
            Effects.Dazed = false;
            playedDazedSound = false;
          }
        }

        // Bonuses
        if (Rage)
        {
          // Each bonus counts down, shows its particles and resets its timer to zero when it ends.
          rageTime -= elapsed;
          rageParticles.Add(Position);
          if (rageTime.TotalSeconds <= 0)
          {
            Rage = false;
            rageTime = TimeSpan.Zero;
          }
        }
        if (Lucky)
        {
          luckyTime -= elapsed;
          luckyParticles.Add(Position);
          if (luckyTime.TotalSeconds <= 0)
          {
            Lucky = false;
            luckyTime = TimeSpan.Zero;
          }
        }
        if (invincible)
        {
          invincibleTime -= elapsed;
          invincibleParticles.Add(Position);
          if (invincibleTime.TotalSeconds <= 0)
          {
            invincible = false;
          }
        }

        // Timers
        if (invulnerable)
        {
          invulnerableTime -= elapsed;
          if (invulnerableTime.TotalSeconds <= 0)
          {
            invulnerable = false;
          }
        }
        if (!canShoot)
        {
          timeToNextShot -= elapsed;
          if (timeToNextShot.TotalSeconds <= 0)
          {
            canShoot = true;
          }
        }
        // Once the sword animation finishes, the matching walk animation returns.
        if (swordActive && AnimationController.IsFinished)
        {
          swordActive = false;
          SetAnimation(HasSword ? PlayerAnimations.Walk : PlayerAnimations.WalkNoWeapon);
        }

        // Mayhem: the chest fires where the right stick points, and surviving raises the level
        if (mayhem)
        {
          timeToNextChestShot -= elapsed;
          // A shot needs the stick held, the cooldown elapsed and a free projectile in the pool.
          // The next shot comes 0.2 s later, or 0.1 s with Rage.
          if (stickFiring && timeToNextChestShot.TotalSeconds <= 0 && projectiles.AvailableCount > 0)
          {
            Projectile projectile = projectiles.Get().Item;
            projectile.Initialise(area, Section, chestShotTexture, impactTexture, strengthMayhemShot, Position, XNMath.DirectionFromAngle(stickFireAngle), 0.8f, 0.0f);
            XNSound.Play(mayhemShotSound, 0.3f, XNMath.RandomBetween(-0.1f, 0.1f), Position, area.Camera.Position);
            timeToNextChestShot = (Rage ? TimeSpan.FromSeconds(0.1) : TimeSpan.FromSeconds(0.2));
          }
          survivalTime += elapsed;
          // Every 20 s alive raises the mayhem level by 1, up to 9.
          if (survivalTime.TotalSeconds >= 20.0)
          {
            area.MayhemLevel = MathHelper.Min(area.MayhemLevel + 1, 9);
            survivalTime = TimeSpan.Zero;
          }
        }

        // The keyhole takes the key; A uses the trapdoor, chest or gold chest the player is at
        if (HasKey && !area.Keyhole.Used && BaseRectangle().Intersects(area.Keyhole.BoundingRectangle()))
        {
          // Using the keyhole consumes the key and restores the walk animation.
          area.Keyhole.Use();
          HasKey = false;
          SetAnimation(HasSword ? PlayerAnimations.Walk : PlayerAnimations.WalkNoWeapon);
        }
        // These three flags are recomputed every active frame; each needs the object still unused
        // or locked.
        onTrapdoor = area.Type == Area.AreaType.TrapdoorRoom && !area.TrapDoor.Used && BaseRectangle().Intersects(area.TrapDoor.BoundingRectangle());
        onChest = area.HasChest && area.Chest.State == Dungeon.Chest.ChestState.Locked && XNMath.CirclesIntersect(CollisionCircle, area.Chest.BoundingCircle());
        onGoldChest = area.FinalArea && area.GoldChest.State == GoldChest.ChestState.Locked && XNMath.CirclesIntersect(CollisionCircle, area.GoldChest.BoundingCircle());
      }
      else if (State == PlayerState.Dead && delay.TotalSeconds < 2.0)
      {
        // The delay < 2 condition makes the game-over screen show only once, 2 s after death, and
        // it is told whether the player has the chest.
        delay += elapsed;
        if (delay.TotalSeconds >= 2.0)
        {
          GameplayScreen.Instance.ShowGameOverScreen(HasChest);
        }
      }

      // At 1 life outside mayhem, the low-life sound is restarted whenever it isn't playing; in
      // every other case it is stopped.
      if (State == PlayerState.Active && Lives == 1 && !mayhem)
      {
        if (lowlifeSoundInstance.State != SoundState.Playing)
        {
          lowlifeSoundInstance.Play();
        }
      }
      else if (lowlifeSoundInstance.State == SoundState.Playing)
      {
        lowlifeSoundInstance.Stop();
      }

      // damaged is consumed here, giving one burst of blood for each frame that set it.
      if (damaged)
      {
        bloodParticles.Add(Position);
        damaged = false;
      }

      // Projectiles
      foreach (XNPool<Projectile>.Node projectileNode in projectiles.ActiveNodes)
      {
        Projectile projectile = projectileNode.Item;
        projectile.Update(elapsed);
        if (projectile.State == Projectile.ProjectileState.Active)
        {
          if (projectile.Type == Projectile.ProjectileType.Timed)
          {
            projSmokeParticles.Add(projectile.Position);
          }
          else
          {
            projParticles.Add(projectile.Position);
          }
        }
        else if (projectile.State == Projectile.ProjectileState.Finished)
        {
          // Finished projectiles are only flagged during the loop and returned after it, so the
          // active list isn't changed while it is enumerated.
          projectiles.FlagForReturn(projectileNode);
        }
      }
      projectiles.ReturnAllFlagged();

      // Collisions are skipped during the knocked-out start.
      if (!Starting)
      {
        HandleCollisions(elapsed);
      }

      // The chest carries the player inside it, else follows behind
      if (InChest)
      {
        Chest.Position = Position;
      }
      else if (ChestIsFollowing)
      {
        // The chest trails at 50 units and closes the whole excess in one step; e.g. at 80 away it
        // moves 30 and turns toward its step.
        float distance = Vector2.Distance(Chest.Position, Position);
        if (distance > 50)
        {
          Vector2 step = XNMath.GetDirection(Chest.Position, Position) * (distance - 50);
          Chest.Position += step;
          SetChestView(MathHelper.ToDegrees(XNMath.AngleFromDirection(step)));
        }
      }
      Chest.Update(elapsed);
      sword.Update(elapsed);
      betty.Update(elapsed);

      projParticles.Update(elapsed);
      projSmokeParticles.Update(elapsed);
      projShockwaveParticles.Update(elapsed);
      projShockwaveSmallParticles.Update(elapsed);
      dustParticles.Update(elapsed);
      bloodParticles.Update(elapsed);
      fireParticles.Update(elapsed);
      poisonParticles.Update(elapsed);
      rageParticles.Update(elapsed);
      luckyParticles.Update(elapsed);
      invincibleParticles.Update(elapsed);

      // Camera: it draws back while the player moves and closes in while the player stands
      if (stopped)
      {
        // Zoom rises while the player stands and falls while they move. The clamp takes
        // cameraZoomMax as its lower bound and cameraZoomMin as its upper.
        cameraZoom += cameraZoomSpeedIn * seconds;
      }
      else
      {
        cameraZoom -= cameraZoomSpeedOut * seconds;
      }
      cameraZoom = MathHelper.Clamp(cameraZoom, cameraZoomMax, cameraZoomMin);
      Camera.Zoom = cameraZoom;
      // cameraStickOffset shifts the view away from the player.
      Camera.Position = Position + cameraStickOffset;
    }

    /// <summary>
    /// Maps a heading in degrees to the chest's view: under 45 or over 315 is Back, under 135
    /// Right, under 225 Front and the rest Left. E.g. exactly 45 gives Right and exactly 315 gives
    /// Left.
    /// </summary>
    private void SetChestView(float angle)
    {
      if (angle < 45 || angle > 315)
      {
        Chest.SetView(SpriteView.Back);
      }
      else if (angle < 135)
      {
        Chest.SetView(SpriteView.Right);
      }
      else if (angle < 225)
      {
        Chest.SetView(SpriteView.Front);
      }
      else
      {
        Chest.SetView(SpriteView.Left);
      }
    }
  }
}
