/*
 * Each frame, this reads the raw W, A, S and D key states and collects nearby battle NPCs whose
 * aggro radius is known. It zeroes the held movement keys when the player's ground-plane heading
 * would bring them closer to any such aggro ring. The heading runs from a stored anchor position
 * to the current position, measured on X and Z only. Update is meant to run once per frame, since
 * key changes and the anchor are tracked between calls. Reset clears that tracking and moves the
 * anchor to the player.
 */
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using Dalamud.Game.ClientState.Keys;
using Dalamud.Game.ClientState.Objects.Enums;
using Dalamud.Game.ClientState.Objects.SubKinds;
using Dalamud.Game.ClientState.Objects.Types;

namespace NoBodyPull.Services;

public class MovementGuardService
{
    /// <summary>
    /// A step counts as inward only if the point this far ahead along the heading is more than 0.01
    /// closer to a hitbox edge than the player is now.
    /// </summary>
    private const  float                 ProjectionDistance = 0.5f;
    private static readonly VirtualKey[] MovementKeys       = [VirtualKey.W, VirtualKey.A, VirtualKey.S, VirtualKey.D];

    /// <summary>
    /// Holds the keys seen pressed in the previous Update, so its count before the loop shows
    /// whether any movement key was already held.
    /// </summary>
    private readonly Dictionary<VirtualKey, int> physicalKeyStates = [];
    private readonly AggroDataService            aggroData;


    /// <summary>
    /// The anchor for the heading; it only advances on frames that are not blocked, or when
    /// movement starts or switches keys.
    /// </summary>
    private  Vector3 lastValidPosition;
    /// <summary>
    /// Lets the chat warning print only on the first frame of a blocked run.
    /// </summary>
    private  bool    wasBlocking;
    private List<(Vector2 Center, float HitboxRadius, float AggroRadius)> currentThreats = [];

    public float LastNearestDistance { get; private set; } = float.MaxValue;
    public bool  IsCurrentlyBlocking { get; private set; }
    public float LastUsedRadius      { get; private set; }
    public IReadOnlyList<(Vector2 Center, float HitboxRadius, float AggroRadius)> CurrentThreats => currentThreats;

    public MovementGuardService(AggroDataService aggroData)
    {
        this.aggroData = aggroData;
    }



    public void Update(bool showChatWarning)
    {
        if (Service.Objects.LocalPlayer == null)
        {
            Reset();
            return;
        }

        var playerPosition = Service.Objects.LocalPlayer.Position;
        var threats        = FindNearbyThreats(playerPosition);

        currentThreats = BuildOverlayThreats();

        var keysHeldBefore = physicalKeyStates.Count;
        var keysChanged    = false;
        var movedThisFrame = false;
        foreach (var key in MovementKeys)
        {
            var raw = Service.KeyState.GetRawValue(key);
            // Set when any key's pressed state differs from what was recorded for it last frame.
            keysChanged |= (raw != 0) != physicalKeyStates.ContainsKey(key);
            if (raw != 0)
            {
                physicalKeyStates[key] = raw;
                movedThisFrame         = true;
            }
            else
            {
                physicalKeyStates.Remove(key);
            }
        }

        if (threats.Count == 0)
        {
            LastNearestDistance = float.MaxValue;
            IsCurrentlyBlocking = false;
            wasBlocking         = false;
            if (movedThisFrame)
                lastValidPosition = playerPosition;
            return;
        }

        // The list is sorted by hitbox-edge distance, so this is the closest threat. It feeds the
        // stats and the warning even when a farther threat triggers the block.
        var nearest = threats[0];
        LastNearestDistance = nearest.Distance;
        LastUsedRadius      = nearest.AggroRadius;

        // Standing still re-anchors here, so the next movement is measured from a fresh start.
        if (!movedThisFrame) {
            lastValidPosition   = playerPosition;
            IsCurrentlyBlocking = false;
            wasBlocking         = false;
            return;
        }

        // A switch from other held keys is a new heading: it is measured from where the player now
        // stands, as after a release, so a stale inward heading cannot block backing away.
        if (keysChanged && keysHeldBefore > 0)
            lastValidPosition = playerPosition;

        var lastValidCenter = new Vector2(lastValidPosition.X, lastValidPosition.Z);
        var currentCenter   = new Vector2(playerPosition.X, playerPosition.Z);
        var moveDir         = currentCenter - lastValidCenter;

        var wouldBlock = false;
        // Offsets under 0.01 yalm (0.0001 squared) give no usable heading, so nothing is blocked.
        if (moveDir.LengthSquared() >= 0.0001f)
        {
            var dir              = Vector2.Normalize(moveDir);
            var projectedCenter  = currentCenter + dir * ProjectionDistance;

            foreach (var threat in threats)
            {
                var mobCenter        = threat.Center;
                var currentPerimeter = Vector2.Distance(currentCenter, mobCenter) - threat.HitboxRadius;
                var projectedPerimeter = Vector2.Distance(projectedCenter, mobCenter) - threat.HitboxRadius;
                var radius           = threat.AggroRadius;

                // Example: perimeter 10, radius 10, heading straight at the mob gives projected
                // 9.5, which is below 9.99 and within 10, so it blocks. Moving sideways gives
                // about 10.01, so it is allowed.
                if (projectedPerimeter < currentPerimeter - 0.01f && projectedPerimeter <= radius) {
                    wouldBlock = true;
                    break;
                }
            }
        }

        if (wouldBlock)
        {
            // The key list is copied first because the dictionary is enumerated while the game's
            // key values are written.
            foreach (var key in physicalKeyStates.Keys.ToList()) Service.KeyState.SetRawValue(key, 0);
            IsCurrentlyBlocking = true;

            if (showChatWarning && !wasBlocking)
            {
                Service.Chat.Print($"[NoBodyPull] Aggro ring reached ({nearest.Distance:F1} / {nearest.AggroRadius:F1} yalms). Blocking inward movement.");
            }

            wasBlocking = true;
        }
        else
        {
            // The anchor advances only on unblocked frames, so while the same keys stay blocked
            // the heading stays measured from the last allowed position.
            lastValidPosition = playerPosition;
            IsCurrentlyBlocking = false;
            wasBlocking = false;
        }
    }

    /// <summary>
    /// Currently identical to Reset.
    /// </summary>
    public void Release()
    {
        Reset();
    }

    public void Reset()
    {
        physicalKeyStates.Clear();
        currentThreats.Clear();
        IsCurrentlyBlocking = false;
        wasBlocking = false;
        if (Service.Objects.LocalPlayer != null)
            lastValidPosition = Service.Objects.LocalPlayer.Position;
    }

    private List<(Vector2 Center, float HitboxRadius, float Distance, float AggroRadius)> FindNearbyThreats(Vector3 playerPos)
    {
        var threats = new List<(Vector2 Center, float HitboxRadius, float Distance, float AggroRadius)>();
        var playerCenter = new Vector2(playerPos.X, playerPos.Z);

        foreach (var obj in Service.Objects)
        {
            if (obj is not IBattleNpc npc || obj is IPlayerCharacter) continue;
            // Only living, valid, targetable battle NPCs with this exact OwnerId are considered;
            // overlay building repeats this filter.
            if (npc.OwnerId != 0xE0000000 || npc.IsDead || !npc.IsValid() || npc.ObjectKind != ObjectKind.BattleNpc || !npc.IsTargetable) continue;

            var mobCenter = new Vector2(npc.Position.X, npc.Position.Z);
            var hitboxRadius = npc.HitboxRadius;
            var distToCenter = Vector2.Distance(playerCenter, mobCenter);
            var distToHitboxEdge = distToCenter - hitboxRadius;

            var aggroRadius = aggroData.GetAggroRadius(npc.NameId);
            // NPCs without a known aggro radius are ignored entirely.
            if (aggroRadius == null) continue;

            // The extra yalm includes mobs just outside their ring. For example, radius 10 with
            // the edge at 10.8 is included, so an approach is caught before crossing.
            if (distToHitboxEdge <= aggroRadius.Value + 1.0f)
            {
                threats.Add((mobCenter, hitboxRadius, distToHitboxEdge, aggroRadius.Value));
            }
        }

        threats.Sort((a, b) => a.Distance.CompareTo(b.Distance));
        return threats;
    }

    /// <summary>
    /// Unlike FindNearbyThreats there is no distance cut, so the overlay shows every filtered NPC
    /// with a known radius.
    /// </summary>
    private List<(Vector2 Center, float HitboxRadius, float AggroRadius)> BuildOverlayThreats()
    {
        var threats = new List<(Vector2 Center, float HitboxRadius, float AggroRadius)>();

        foreach (var obj in Service.Objects)
        {
            if (obj is not IBattleNpc npc || obj is IPlayerCharacter) continue;
            if (npc.OwnerId != 0xE0000000 || npc.IsDead || !npc.IsValid() || npc.ObjectKind != ObjectKind.BattleNpc || !npc.IsTargetable) continue;

            var aggroRadius = aggroData.GetAggroRadius(npc.NameId);
            if (aggroRadius == null) continue;

            threats.Add((new Vector2(npc.Position.X, npc.Position.Z), npc.HitboxRadius, aggroRadius.Value));
        }

        return threats;
    }
}
