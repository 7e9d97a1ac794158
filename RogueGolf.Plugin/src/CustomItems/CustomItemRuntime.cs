/*
 * Runs four custom items (a capture ball, a gravity swapper, a green protector dome and a leaf
 * blower) during a networked golf match. It also injects them into native item draws and into the
 * match-setup weight sliders. Harmony prefixes on native inventory, movement, golfer, hittable,
 * rocket and item-lookup methods reach the most recently constructed instance through Current, and
 * fall back to native behaviour when it is null. The host simulates effects in Tick and FixedTick,
 * and SendState serializes green, gravity, capture and blower state into snapshots that clients
 * apply in ReceiveServer; clients send only hello and use intents. Cleanup tears every effect down
 * on scene or hole change, on disable and on shutdown.
 */
using BepInEx.Configuration;
using Mirror;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using HarmonyLib;
using UnityEngine;
using UnityEngine.UI;
using RogueGolf.Shared;
namespace RogueGolf.CustomItems
{
    internal sealed class CustomItemRuntime : IDisposable
    {
        /// <summary>
        /// One ball in play, keyed by its carrier's netId. Victim 0 means the ball is empty. Slot
        /// is the inventory slot that must still hold the ball. Fallback is the release point of
        /// last resort: the carrier's launch position, replaced by the victim's position once
        /// someone is caught. Until is a NetworkTime deadline. Visual exists only on the local
        /// machine.
        /// </summary>
        sealed class Capture{internal uint Carrier,Victim;internal int Slot;internal Vector3 Position,Velocity,Fallback;internal double Until;internal bool Flying;internal GameObject Visual;}
        /// <summary>
        /// State captured just before a player is hidden, so that ApplyCapturePlayer can restore
        /// the exact kinematic flag and visibility afterwards, and CleanupCapture can fall back to
        /// the stored position.
        /// </summary>
        sealed class CapturedPlayer{internal PlayerInfo Player;internal bool Kinematic,Visible;internal Vector3 Position;}
        ConfigEntry<float> captureDuration,captureImmunity;
        /// <summary>
        /// Keyed by carrier netId, so a player has at most one ball in play at a time; a new throw
        /// while an entry exists reuses that entry.
        /// </summary>
        readonly Dictionary<uint,Capture> captures=new Dictionary<uint,Capture>();
        /// <summary>
        /// Keyed by victim netId; records who is actually suspended on this machine, which can
        /// differ from captures on clients until the next snapshot arrives.
        /// </summary>
        readonly Dictionary<uint,CapturedPlayer> hiddenPlayers=new Dictionary<uint,CapturedPlayer>();
        /// <summary>
        /// Victim netId mapped to the NetworkTime until which that player cannot be captured again;
        /// TickCapture prunes entries whose time has passed.
        /// </summary>
        readonly Dictionary<uint,double> immunity=new Dictionary<uint,double>();
        /// <summary>
        /// Reused hit buffer for ball sweeps; a sweep that touches more than 64 colliders only sees
        /// the first 64 returned.
        /// </summary>
        readonly RaycastHit[] captureHits=new RaycastHit[64];
        /// <summary>
        /// Set by the constructor and cleared in Dispose only while it still points at that
        /// instance; every static Harmony prefix reads it and lets the native method run when it is
        /// null.
        /// </summary>
        internal static CustomItemRuntime Current;
        void ConfigureCapture(ConfigFile c)
        {
         captureDuration=c.Bind("CustomItems.capture_ball","MaximumSeconds",CustomItemDefaults.CaptureDuration,new ConfigDescription("Maximum occupied time, including throw flight.",new AcceptableValueRange<float>(2f,4f)));
         captureImmunity=c.Bind("CustomItems.capture_ball","ImmunitySeconds",CustomItemDefaults.CaptureImmunity,new ConfigDescription("Post-release capture immunity.",new AcceptableValueRange<float>(1f,5f)));
        }
        /// <summary>
        /// A player is captured if this machine has suspended them or if any ball names them as
        /// victim; the Victim!=0 test keeps netId 0 from matching empty balls.
        /// </summary>
        internal bool IsCaptured(uint id){return hiddenPlayers.ContainsKey(id)||captures.Values.Any(c=>c.Victim==id&&c.Victim!=0);}
        /// <summary>
        /// Only an occupied ball reports its slot, so an empty ball in flight does not lock
        /// inventory selection or restrict Activate.
        /// </summary>
        internal bool CarrierSlot(uint id,out int slot){slot=-1;Capture c;if(!captures.TryGetValue(id,out c)||c.Victim==0)return false;slot=c.Slot;return true;}
        /// <summary>
        /// Two paths. An existing entry that is not flying is an occupied ball held by the carrier;
        /// throwing it sets it flying again at 18 forward plus 3 up, keeping Victim, Fallback and
        /// Until so the capture deadline keeps running. Otherwise a fresh empty ball launches at 22
        /// forward plus 2 up with a 3.5 s deadline. Neither path consumes the item; Release,
        /// FinishMiss or KillCaptured do that when the ball resolves.
        /// </summary>
        bool ThrowCapture(PlayerInfo p,int slot,Vector3 direction)
        {
         Capture c;
         if(captures.TryGetValue(p.netId,out c))
         {
          // A second throw while the ball is still in the air is refused, and Activate then sends
          // no state.
          if(c.Flying)return false;
          // The ball starts 1.2 above the carrier's origin and 0.8 along the aim; for a carrier at
          // (0,0,0) aiming (0,0,1) it starts at (0,1.2,0.8).
          c.Flying=true;c.Position=p.transform.position+Vector3.up*1.2f+direction*.8f;
          c.Velocity=direction*18f+Vector3.up*3f;log($"Occupied Capture Ball thrown carrier={p.netId}");return true;
         }
         c=new Capture{Carrier=p.netId,Slot=slot,Flying=true,Position=p.transform.position+Vector3.up*1.2f+direction*.8f,
          Velocity=direction*22f+Vector3.up*2f,Until=NetworkTime.time+3.5,Fallback=p.transform.position};
         captures[p.netId]=c;log($"Capture Ball launched carrier={p.netId}");return true;
        }
        /// <summary>
        /// Host fixed-step flight for every flying ball. Gravity is added to the velocity, then a
        /// 0.2-radius sphere is swept along this step's movement and the nearest relevant hit
        /// decides the outcome. An occupied ball that lands releases or kills its victim. An empty
        /// ball that hits an eligible, non-immune player captures them. Any other hit is a miss.
        /// </summary>
        void TickProjectiles()
        {
         // Snapshot with ToArray because Release, FinishMiss and KillCaptured remove entries from
         // captures inside the loop.
         foreach(var c in captures.Values.Where(x=>x.Flying).ToArray())
         {
          // Velocity is updated before the step is computed, so the step uses the new velocity;
          // with gravity (0,-9.81,0) and a 0.02 s fixed step, vertical speed falls by about 0.196
          // each step.
          c.Velocity+=Physics.gravity*Time.fixedDeltaTime;
          Vector3 step=c.Velocity*Time.fixedDeltaTime;
          int count=Physics.SphereCastNonAlloc(c.Position,.2f,step.normalized,captureHits,step.magnitude,~0,QueryTriggerInteraction.Ignore);
          RaycastHit? hit=null;
          for(int i=0;i<count;i++)
          {
           var h=captureHits[i];var pi=h.collider.GetComponentInParent<PlayerInfo>();
           // Hits on the thrower, on the ball's own victim or on any captured player are skipped,
           // so the ball does not collide with its launcher or with hidden bodies.
           if(pi!=null&&(pi.netId==c.Carrier||pi.netId==c.Victim||IsCaptured(pi.netId)))continue;
           if(hit==null||h.distance<hit.Value.distance)hit=h;
          }
          if(hit!=null)
          {
           // The ball is placed 0.25 out along the surface normal. A hit at distance 0 means the
           // sphere started inside the collider, and Unity gives no usable contact point for that,
           // so the position is left as it was.
           var h=hit.Value;if(h.distance>.001f)c.Position=h.point+h.normal*.25f;
           if(c.Victim!=0)
           {
            // Without a BoundsManager the bounds test is skipped and every landing becomes a
            // release.
            if(BoundsManager.HasInstance&&!BoundsManager.IsPointInLevelBoundsImmediate(c.Position))KillCaptured(c);
            else Release(c,c.Position,"landing");
            continue;
           }
           // Diagnostic log of every collision and why the hit player was or was not a valid
           // target.
           var victim=h.collider.GetComponentInParent<PlayerInfo>();log($"Capture collision {h.collider.name} victim={(victim==null?"none":victim.netId+" eligible="+Eligible(victim)+" resolved="+victim.AsGolfer.IsMatchResolved+" visible="+victim.Movement.IsVisible)}");
           // Immunity passes when the victim has no entry or the entry's time is not later than
           // now.
           if(victim!=null&&Eligible(victim)&&!IsCaptured(victim.netId)&&(!immunity.TryGetValue(victim.netId,out double until)||until<=NetworkTime.time))
           {
            var carrier=Player(c.Carrier);
            // If the carrier has vanished or been captured during the flight, the throw ends as a
            // miss, which removes the ball from the carrier.
            if(carrier==null||IsCaptured(carrier.netId)){FinishMiss(c);continue;}
            // Fallback is switched to the victim's pre-capture position, which SafeRelease later
            // searches around.
            c.Victim=victim.netId;c.Fallback=victim.transform.position;
            // Until restarts from the capture moment, replacing the 3.5 s launch deadline with the
            // configured 2 to 4 s.
            c.Until=NetworkTime.time+Setting(captureDuration);
            // Flying false puts the ball back in the carrier's hand: TickProjectiles stops moving
            // it, TickCapture destroys its visual, and CarrierSlot now locks the carrier's slot.
            c.Flying=false;c.Velocity=Vector3.zero;
            // The victim is suspended on the host and a kind 2 packet hides them on clients at
            // once, without waiting for the next 0.1 s snapshot.
            victim.AsGolfer.CancelAllActions();ApplyCapturePlayer(c.Victim,c.Fallback,false);
            BroadcastCapturePlayer(c.Victim,c.Fallback,false);
            Notify($"CAPTURED — throw within {Setting(captureDuration):F1}s");
            SendState();continue;
           }
           // Walls, ineligible players, captured players and immune players all end an empty throw
           // here.
           FinishMiss(c);
          }
          else c.Position+=step;
         }
        }
        /// <summary>
        /// Runs every frame on host and clients. Only the server branch ends captures: for
        /// out-of-bounds flight, a lost carrier or ball, an interrupted victim, a timeout or an
        /// invalid position. The shared part keeps victims hidden, keeps the local carrier on the
        /// ball slot and drives the spinning ball visual.
        /// </summary>
        void TickCapture()
        {
         // Snapshot because the server branch removes entries while looping.
         foreach(var c in captures.Values.ToArray())
         {
          var carrier=Player(c.Carrier);var victim=Player(c.Victim);
          if(NetworkServer.active)
          {
           // An occupied ball in flight that leaves level bounds kills its victim here, as well as
           // on landing in TickProjectiles.
           if(c.Victim!=0&&c.Flying&&BoundsManager.HasInstance&&!BoundsManager.IsPointInLevelBoundsImmediate(c.Position)){KillCaptured(c);continue;}
           // The carrier must still exist, be eligible, not be captured, and still hold
           // capture_ball in Slot. If not, an occupied ball releases at Fallback and an empty one
           // is a miss.
           if(carrier==null||!Eligible(carrier)||IsCaptured(c.Carrier)||c.Slot>=carrier.Inventory.slots.Count||
              Registry.Get(carrier.Inventory.slots[c.Slot].itemType)?.Id!="capture_ball")
           {
            if(c.Victim!=0)Release(c,c.Fallback,"carrier interrupted");else FinishMiss(c);
            continue;
           }
           // A victim who left the match, is spectating, or is respawning or drowning is let go at
           // Fallback.
           if(c.Victim!=0&&(victim==null||victim.AsGolfer.IsMatchResolved||victim.AsSpectator.IsSpectating||
            victim.Movement.IsRespawningOrDrowning))
           {
            Release(c,c.Fallback,"victim interrupted");continue;
           }
           // Ends on the deadline, on a non-finite position, or when the ball falls 60 below
           // Fallback; with Fallback y=10, a ball at y=-51 ends the capture.
           if(NetworkTime.time>=c.Until||!Valid(c.Position)||c.Position.y<c.Fallback.y-60f)
           {
            // A thrown ball releases where it is; a held ball releases at the carrier's current
            // position. SafeRelease then looks for ground near that point.
            if(c.Victim!=0)Release(c,c.Flying?c.Position:carrier.transform.position,"timeout/bounds");else FinishMiss(c);
            continue;
           }
          }
          if(c.Victim!=0)
          {
           // Clients may learn of a capture from a snapshot before, or without, the kind 2 packet,
           // for example after joining late, so every occupied capture re-hides its victim when it
           // is not already tracked.
           if(!hiddenPlayers.ContainsKey(c.Victim)&&victim!=null)ApplyCapturePlayer(c.Victim,c.Fallback,false);
           // The local carrier's equipped slot is pulled back to the ball each frame; the Select
           // prefix already blocks choosing other slots.
           if(carrier!=null&&carrier.isLocalPlayer&&carrier.Inventory.EquippedItemIndex!=c.Slot)
            carrier.Inventory.TrySelectItemSlot(c.Slot);
          }
          if(c.Flying)
          {
           // The visual is made on the first flying frame and destroyed as soon as the ball is
           // held, so a held ball has no world visual.
           if(c.Visual==null)c.Visual=Registry.Assets.Create("capture_ball");
           c.Visual.transform.position=c.Position;c.Visual.transform.Rotate(140f*Time.deltaTime,200f*Time.deltaTime,0);
           Registry.Assets.Animate(c.Visual,c.Victim!=0,false);
          }
          else if(c.Visual!=null){UnityEngine.Object.Destroy(c.Visual);c.Visual=null;}
         }
         // Expired immunity entries are removed here on every machine that runs TickCapture.
         foreach(uint id in immunity.Where(x=>x.Value<=NetworkTime.time).Select(x=>x.Key).ToArray())immunity.Remove(id);
        }
        /// <summary>
        /// With visible false the player is suspended: a CapturedPlayer snapshot is taken, actions
        /// are cancelled, velocities are zeroed, the body is made kinematic, the player is hidden
        /// and colliders are refreshed. A repeat hide does nothing. With visible true the player is
        /// restored only if tracked: saved flags come back, the player is teleported, gets an
        /// upward pop and starts immunity. A player no longer spawned is simply dropped from
        /// tracking.
        /// </summary>
        void ApplyCapturePlayer(uint id,Vector3 position,bool visible)
        {
         var p=Player(id);
         if(p==null){hiddenPlayers.Remove(id);return;}
         var body=p.AsEntity.Rigidbody;
         if(!visible)
         {
          // A player already hidden is not snapshotted again, so the saved flags stay those from
          // before the first hide.
          if(hiddenPlayers.ContainsKey(id))return;
          hiddenPlayers[id]=new CapturedPlayer{Player=p,Kinematic=body.isKinematic,Visible=p.Movement.IsVisible,Position=p.transform.position};
          p.AsGolfer.CancelAllActions();body.linearVelocity=Vector3.zero;body.angularVelocity=Vector3.zero;
          body.isKinematic=true;p.Movement.NetworkisVisible=false;p.Movement.UpdateEnabledColliders();
          log($"Captured player suspended id={id}");return;
         }
         // An untracked player is ignored on restore, so a duplicate show packet does not teleport
         // anyone or grant immunity.
         CapturedPlayer s;if(!hiddenPlayers.TryGetValue(id,out s))return;hiddenPlayers.Remove(id);
         body.isKinematic=s.Kinematic;p.Movement.NetworkisVisible=s.Visible;p.Movement.UpdateEnabledColliders();
         // The local player teleports through movement's Teleport. Remote players are moved by
         // setting rigidbody and transform between InformWillTeleport and InformTeleported.
         if(p.isLocalPlayer)p.Movement.Teleport(position,p.transform.rotation,true);
         else{p.AsEntity.InformWillTeleport();body.position=position;p.transform.position=position;p.AsEntity.InformTeleported();}
         // The 2 upward velocity is applied only when the restored body is dynamic, since a
         // kinematic body keeps its own motion.
         if(!body.isKinematic){body.linearVelocity=Vector3.up*2f;body.angularVelocity=Vector3.zero;}
         // Immunity is set on every machine that restores the player, so host and clients agree on
         // who can be captured next.
         immunity[id]=NetworkTime.time+Setting(captureImmunity);
         log($"Captured player restored id={id} immunity={Setting(captureImmunity)}");
        }
        void BroadcastCapturePlayer(uint id,Vector3 position,bool visible)
        {
         // Kind 2 wire layout after Packet's version byte: kind byte, victim netId, three position
         // floats, then the visible flag, matching ReceiveServer's kind 2 branch.
         Broadcast(Packet(w=>{w.Write((byte)2);w.Write(id);Vector(w,position);w.Write(visible);}));
        }
        /// <summary>
        /// Searches for a standable release point in two passes of 25 probes. The first pass
        /// centres on desired if it is finite and on fallback otherwise; the second pass uses
        /// fallback. Each probe casts down from 8 above, over 30, onto groundable layers. It
        /// rejects steep ground, points outside level bounds, and space occupied by anything except
        /// the victim. If all 50 probes fail, the result is fallback raised by 0.2.
        /// </summary>
        Vector3 SafeRelease(Vector3 desired,Vector3 fallback,uint victim)
        {
         for(int attempt=0;attempt<2;attempt++)
         {
          for(int i=0;i<25;i++)
          {
           Vector3 p=attempt==0&&Valid(desired)?desired:fallback;
           // Probe 0 tests the centre. Probe i is turned i×137.5 degrees about vertical at radius
           // 1+i/8; for i=8 that is 1100 degrees, which is 20 degrees, at radius 2. The probes
           // spiral outward to a radius of 4 at i=24.
           Vector3 offset=i==0?Vector3.zero:Quaternion.Euler(0,i*137.5f,0)*Vector3.forward*(1+i/8f);
           RaycastHit h;
           // Ground whose normal has y below 0.65, steeper than about 49 degrees, is rejected.
           if(!Physics.Raycast(p+offset+Vector3.up*8f,Vector3.down,out h,30f,GameManager.LayerSettings.PlayerGroundableMask,QueryTriggerInteraction.Ignore)||h.normal.y<.65f)continue;
           // The result sits 0.15 above the hit point so the restored body does not start inside
           // the ground.
           var c=h.point+Vector3.up*.15f;
           if(BoundsManager.HasInstance&&!BoundsManager.IsPointInLevelBoundsImmediate(c))continue;
           // A capsule from 0.5 to 1.4 above the point with radius 0.32 must touch nothing but the
           // victim's own colliders; any other collider, on any layer, rejects the probe.
           if(Physics.OverlapCapsule(c+Vector3.up*.5f,c+Vector3.up*1.4f,.32f,~0,QueryTriggerInteraction.Ignore).Any(x=>{var pi=x.GetComponentInParent<PlayerInfo>();return pi==null||pi.netId!=victim;}))continue;
           return c;
          }
         }
         return fallback+Vector3.up*.2f;
        }
        /// <summary>
        /// Ends an occupied capture with the victim alive. The entry is removed first, so the
        /// SendState at the end no longer lists it. The victim is restored at a SafeRelease point
        /// on the host and, through a kind 2 packet, on clients. The ball is consumed only if the
        /// slot still holds capture_ball.
        /// </summary>
        void Release(Capture c,Vector3 desired,string reason)
        {
         captures.Remove(c.Carrier);var release=SafeRelease(desired,c.Fallback,c.Victim);
         ApplyCapturePlayer(c.Victim,release,true);BroadcastCapturePlayer(c.Victim,release,true);
         var carrier=Player(c.Carrier);
         if(carrier!=null&&c.Slot<carrier.Inventory.slots.Count&&Registry.Get(carrier.Inventory.slots[c.Slot].itemType)?.Id=="capture_ball")
          Consume(carrier.Inventory,c.Slot);
         if(c.Visual!=null)UnityEngine.Object.Destroy(c.Visual);
         Registry.Assets.Pulse(release,new Color(.2f,1f,.7f));
         Notify($"CAPTURE RELEASED ({reason})");log($"Capture release carrier={c.Carrier} victim={c.Victim} at={release}");SendState();
        }
        /// <summary>
        /// Ends an empty ball: no victim to restore; the ball item is consumed only if the slot
        /// still holds capture_ball, and the pulse marks where the ball stopped.
        /// </summary>
        void FinishMiss(Capture c)
        {
         captures.Remove(c.Carrier);var carrier=Player(c.Carrier);
         if(carrier!=null&&c.Slot<carrier.Inventory.slots.Count&&Registry.Get(carrier.Inventory.slots[c.Slot].itemType)?.Id=="capture_ball")
          Consume(carrier.Inventory,c.Slot);
         if(c.Visual!=null)UnityEngine.Object.Destroy(c.Visual);
         Registry.Assets.Pulse(c.Position,new Color(.8f,.9f,1f));
         log("Capture Ball missed/expired");
        }
        /// <summary>
        /// Ends an occupied capture by elimination. The victim is made visible again at Fallback
        /// and then eliminated as environmental, with the carrier set as potential credit when the
        /// carrier still exists. The carrier's slot is consumed whenever it is in range.
        /// </summary>
        void KillCaptured(Capture c)
        {
         var victim=Player(c.Victim);var carrier=Player(c.Carrier);captures.Remove(c.Carrier);
         ApplyCapturePlayer(c.Victim,c.Fallback,true);BroadcastCapturePlayer(c.Victim,c.Fallback,true);
         if(victim!=null)
         {
          if(carrier!=null)victim.AsGolfer.ServerSetPotentialEliminationReason(carrier.AsGolfer,ItemUseId.Invalid,EliminationReason.Environmental);
          victim.AsGolfer.ServerEliminate(EliminationReason.Environmental);
         }
         if(carrier!=null&&c.Slot<carrier.Inventory.slots.Count)Consume(carrier.Inventory,c.Slot);
         if(c.Visual!=null)UnityEngine.Object.Destroy(c.Visual);
         Notify("CAPTURE BALL — OUT OF BOUNDS KILL");
         log($"Capture environmental kill carrier={c.Carrier} victim={c.Victim}");SendState();
        }
        /// <summary>
        /// On the server, occupied captures go through Release, which consumes items and informs
        /// clients. On clients, and for empty balls, victims are only unhidden and visuals dropped.
        /// Anyone still hidden afterwards, for example via a kind 2 packet with no matching entry,
        /// is restored at their stored position. All immunity is forgotten.
        /// </summary>
        void CleanupCapture(string reason)
        {
         foreach(var c in captures.Values.ToArray())
         {
          if(NetworkServer.active&&c.Victim!=0)Release(c,c.Fallback,reason);
          else
          {
           if(c.Victim!=0)ApplyCapturePlayer(c.Victim,c.Fallback,true);
           if(c.Visual!=null)UnityEngine.Object.Destroy(c.Visual);
          }
         }
         captures.Clear();
         foreach(var pair in hiddenPlayers.ToArray())ApplyCapturePlayer(pair.Key,pair.Value.Position,true);
         immunity.Clear();
        }
        /// <summary>
        /// Per-capture wire order is carrier, victim, slot, position, velocity, fallback, until,
        /// flying, preceded by the count; ReadCapture reads in exactly this order.
        /// </summary>
        void WriteCapture(BinaryWriter w)
        {
         w.Write(captures.Count);
         foreach(var c in captures.Values)
         {
          w.Write(c.Carrier);w.Write(c.Victim);w.Write(c.Slot);Vector(w,c.Position);Vector(w,c.Velocity);Vector(w,c.Fallback);w.Write(c.Until);w.Write(c.Flying);
         }
        }
        /// <summary>
        /// Entries are updated in place by carrier, so a client keeps its existing Visual across
        /// snapshots. Carriers absent from the snapshot are dropped, and their victims are unhidden
        /// at Fallback. More than 64 entries makes Count throw.
        /// </summary>
        void ReadCapture(BinaryReader r)
        {
         int count=Count(r);var ids=new HashSet<uint>();
         for(int i=0;i<count;i++)
         {
          uint carrier=r.ReadUInt32();ids.Add(carrier);Capture c;
          if(!captures.TryGetValue(carrier,out c))captures[carrier]=c=new Capture{Carrier=carrier};
          c.Victim=r.ReadUInt32();c.Slot=r.ReadInt32();c.Position=Vector(r);c.Velocity=Vector(r);c.Fallback=Vector(r);c.Until=r.ReadDouble();c.Flying=r.ReadBoolean();
         }
         foreach(var c in captures.Values.Where(c=>!ids.Contains(c.Carrier)).ToArray())
         {
          if(c.Victim!=0&&hiddenPlayers.ContainsKey(c.Victim))ApplyCapturePlayer(c.Victim,c.Fallback,true);
          if(c.Visual!=null)UnityEngine.Object.Destroy(c.Visual);
          captures.Remove(c.Carrier);
         }
        }
        /// <summary>
        /// Item definitions, config entries and assets; every item lookup by ItemType or id goes
        /// through it.
        /// </summary>
        internal readonly CustomItemRegistry Registry;
        internal readonly SharedGravity Gravity;
        /// <summary>
        /// log writes diagnostics, notice shows player-facing text, itemQuality scales selected
        /// native weights in TrySelect, and compatible gates HostEnabled.
        /// </summary>
        readonly Action<string> log;readonly Func<float> itemQuality;readonly Func<bool> compatible;readonly Action<string> notice;
        /// <summary>
        /// peerReady gates which connections receive broadcasts and may send intents; clientReady
        /// gates the client's own sends.
        /// </summary>
        readonly Func<int,bool> peerReady;readonly Func<bool> clientReady;readonly Harmony itemHarmony;
        /// <summary>
        /// When set, Tick, the menu, the enabled flags and incoming network messages all stop.
        /// </summary>
        internal bool Faulted;
        /// <summary>
        /// NetworkTime for the next held-item refresh and the next periodic snapshot, plus the
        /// previous Enabled&amp;&amp;Playing value used to detect transitions.
        /// </summary>
        double nextVisualScan;double nextState;bool lastEnabled;
        /// <summary>
        /// resetSettings, while non-null, freezes the config values that Setting returns.
        /// </summary>
        ConfigFile itemConfig;ResetSettingsSnapshot resetSettings;
        readonly System.Random random=new System.Random();
        /// <summary>
        /// Last seen scene handle and hole index; the first Tick cleans up whenever the current
        /// values differ from these starting values.
        /// </summary>
        int scene=-1;int hole=-2;
        /// <summary>
        /// Registry and config bindings are created before any patch, and Current is set before
        /// patching so that prefixes firing right away find this instance. Hook throws
        /// MissingMethodException when a target method is absent, which aborts the constructor.
        /// Scene changes are followed through WillChangeScene until Dispose unsubscribes.
        /// </summary>
        internal CustomItemRuntime(ConfigFile config,Harmony harmony,SharedGravity gravity,Func<bool> compatible,Func<int,bool> peerReady,Func<bool> clientReady,Func<float> itemQuality,Action<string> log,Action<string> notice)
        {
         this.itemQuality=itemQuality;itemConfig=config;
         Registry=new CustomItemRegistry(config);Gravity=gravity;this.compatible=compatible;
         this.peerReady=peerReady;this.clientReady=clientReady;this.log=log;this.notice=notice;itemHarmony=harmony;Current=this;
         ConfigureGravity(config);ConfigureCapture(config);ConfigureBlower(config);ConfigureGreen(config);
         ConfigureNativeWeights(harmony);
         ConfigureGreenReflection(harmony);ConfigureRangeWeights(harmony);
         // Priority.First puts this prefix ahead of other prefixes on the native draw; when it
         // returns false the native weighted draw is skipped.
         harmony.Patch(AccessTools.Method(typeof(ItemPool),"GetWeightedRandomItem"),
          prefix:new HarmonyMethod(typeof(CustomItemRuntime),nameof(SelectCustomItem)){priority=Priority.First});
         Hook(harmony,typeof(PlayerInventory),nameof(PlayerInventory.TryUseItem),nameof(Use));
         Hook(harmony,typeof(PlayerInventory),nameof(PlayerInventory.TrySelectItemSlot),nameof(Select));
         Hook(harmony,typeof(PlayerInventory),nameof(PlayerInventory.TryDeselectItem),nameof(Deselect));
         Hook(harmony,typeof(PlayerInventory),nameof(PlayerInventory.DropItem),nameof(Drop));
         Hook(harmony,typeof(ItemData),"get_Name",nameof(Name));
         Hook(harmony,typeof(ItemCollection),nameof(ItemCollection.TryGetItemData),nameof(Lookup));
         Hook(harmony,typeof(ItemCollection),nameof(ItemCollection.GetItemIcon),nameof(Icon));
         Hook(harmony,typeof(PlayerMovement),nameof(PlayerMovement.FixedUpdate),nameof(Move));
         Hook(harmony,typeof(PlayerMovement),"LocalPlayerUpdateVisibility",nameof(Move));
         Hook(harmony,typeof(PlayerMovement),"UpdateOutOfBounds",nameof(Move));
         Hook(harmony,typeof(Hittable),nameof(Hittable.HitWithItem),nameof(Target));
         Hook(harmony,typeof(PlayerGolfer),nameof(PlayerGolfer.CanMove),nameof(CanMove));
         Hook(harmony,typeof(PlayerGolfer),"CanAimSwing",nameof(CanMove));
         Hook(harmony,typeof(PlayerGolfer),"TryStartChargingSwing",nameof(CanMove));
         Hook(harmony,typeof(PlayerMovement),"TryTriggerJump",nameof(MotionAction));
         Hook(harmony,typeof(PlayerMovement),"TryDive",nameof(MotionAction));
         // A null prefix only checks that CancelAllActions is declared, so the constructor fails
         // early if it is absent.
         Hook(harmony,typeof(PlayerGolfer),nameof(PlayerGolfer.CancelAllActions),null);
         BNetworkManager.WillChangeScene+=BeforeSceneChange;
         foreach(var d in Registry.Items)log($"Registered {d.Id} stableId={(int)d.Type} weight={Setting(d.Weight)}");
        }
        /// <summary>
        /// DeclaredMethod finds only methods declared on the type itself, not inherited ones; a
        /// null prefix name patches nothing.
        /// </summary>
        static void Hook(Harmony h,Type type,string method,string prefix)
        {
         var target=AccessTools.DeclaredMethod(type,method);if(target==null)throw new MissingMethodException(type.Name+"."+method);
         if(prefix!=null)h.Patch(target,prefix:new HarmonyMethod(typeof(CustomItemRuntime),prefix));
        }
        /// <summary>
        /// Native item-data lookups for custom types are answered from the registry and skip the
        /// native method; any other type falls through. EnsureRegistered runs before Data is read.
        /// </summary>
        static bool Lookup(ItemType itemType,ref ItemData itemData,ref bool __result)
        {
         var d=Current?.Registry.Get(itemType);if(d==null)return true;
         Current.Registry.EnsureRegistered();itemData=d.Data;__result=itemData!=null;return false;
        }
        /// <summary>
        /// Same pattern for icons: custom types return their registered sprite.
        /// </summary>
        static bool Icon(ItemType itemType,ref Sprite __result)
        {
         var d=Current?.Registry.Get(itemType);if(d==null)return true;
         Current.Registry.EnsureRegistered();__result=d.Data.Icon;return false;
        }
        /// <summary>
        /// Custom types report the definition's Name instead of the native name.
        /// </summary>
        static bool Name(ItemData __instance,ref string __result)
        {
         var d=Current?.Registry.Get(__instance.Type);if(d==null)return true;__result=d.Name;return false;
        }
        /// <summary>
        /// A captured player's use input is eaten and fails. A custom equipped item never reaches
        /// native use: input is eaten and the result is true only when a use intent was actually
        /// sent. Airhorn reactions never fire custom items.
        /// </summary>
        static bool Use(PlayerInventory __instance,bool isAirhornReaction,ref bool shouldEatInput,ref bool __result)
        {
         var runtime=Current;
         if(runtime==null)return true;
         if(runtime.IsCaptured(__instance.PlayerInfo.netId)){shouldEatInput=true;__result=false;return false;}
         if(runtime.Registry.Get(__instance.GetEffectivelyEquippedItem())==null)return true;
         shouldEatInput=true;__result=false;
         if(!isAirhornReaction&&runtime.Enabled&&runtime.Playing&&Eligible(__instance.PlayerInfo))
         {runtime.SendUse(__instance.EquippedItemIndex);__result=true;}
         return false;
        }
        /// <summary>
        /// Captured players cannot change slots, and the carrier of an occupied ball may select
        /// only that ball's slot.
        /// </summary>
        static bool Select(PlayerInventory __instance,int index,ref bool __result)
        {
         var runtime=Current;int slot;
         if(runtime!=null&&(runtime.IsCaptured(__instance.PlayerInfo.netId)||
            (runtime.CarrierSlot(__instance.PlayerInfo.netId,out slot)&&slot!=index)))
         {__result=false;return false;}
         return true;
        }
        /// <summary>
        /// Deselecting is blocked for captured players and for anyone carrying an occupied ball.
        /// </summary>
        static bool Deselect(PlayerInventory __instance,ref bool __result)
        {
         var runtime=Current;int slot;
         if(runtime!=null&&(runtime.IsCaptured(__instance.PlayerInfo.netId)||
            runtime.CarrierSlot(__instance.PlayerInfo.netId,out slot))){__result=false;return false;}
         return true;
        }
        /// <summary>
        /// The native drop runs only when the player is not captured and the equipped item is not
        /// custom, so custom items cannot be dropped.
        /// </summary>
        static bool Drop(PlayerInventory __instance)
        {
         var runtime=Current;
         return runtime==null||!runtime.IsCaptured(__instance.PlayerInfo.netId)&&
          runtime.Registry.Get(__instance.GetEffectivelyEquippedItem())==null;
        }
        /// <summary>
        /// Shared by FixedUpdate, LocalPlayerUpdateVisibility and UpdateOutOfBounds; captured
        /// players skip all three, so native code does not move them, reveal them or run its
        /// out-of-bounds handling on them.
        /// </summary>
        static bool Move(PlayerMovement __instance){return Current==null||!Current.IsCaptured(__instance.PlayerInfo.netId);}
        /// <summary>
        /// Jump and dive report failure for captured players without running native code.
        /// </summary>
        static bool MotionAction(PlayerMovement __instance,ref bool __result)
        {
         if(Current==null||!Current.IsCaptured(__instance.PlayerInfo.netId))return true;
         __result=false;return false;
        }
        /// <summary>
        /// Item hits on a captured player's hittable are skipped entirely; non-player hittables run
        /// normally.
        /// </summary>
        static bool Target(Hittable __instance)
        {
         return Current==null||__instance.AsEntity==null||!__instance.AsEntity.IsPlayer||
          !Current.IsCaptured(__instance.AsEntity.PlayerInfo.netId);
        }
        /// <summary>
        /// Shared by CanMove, CanAimSwing and TryStartChargingSwing, all of which return false for
        /// captured players.
        /// </summary>
        static bool CanMove(PlayerGolfer __instance,ref bool __result)
        {
         if(Current==null||!Current.IsCaptured(__instance.PlayerInfo.netId))return true;
         __result=false;return false;
        }
        /// <summary>
        /// Eligible means the player exists, is still in the match, is not spectating, is visible,
        /// is not respawning, drowning or knocked out, is not in a golf cart seat and is not
        /// frozen. Because captured players are hidden, they fail the visibility test.
        /// </summary>
        internal static bool Eligible(PlayerInfo p)
        {
         return p!=null&&!p.AsGolfer.IsMatchResolved&&!p.AsSpectator.IsSpectating&&p.Movement.IsVisible&&
          !p.Movement.IsRespawningOrDrowning&&!p.Movement.IsKnockedOutOrRecovering&&
          !p.ActiveGolfCartSeat.IsValid()&&p.AsHittable.FrozenState!=FrozenState.Frozen;
        }
        /// <summary>
        /// Resolves a netId through the server's spawned table on the host and the client's table
        /// otherwise; returns null when the id is not spawned or has no PlayerInfo.
        /// </summary>
        internal static PlayerInfo Player(uint id){return(NetworkServer.active?NetworkServer.spawned:NetworkClient.spawned).TryGetValue(id,out var v)?v.GetComponent<PlayerInfo>():null;}
        internal static IEnumerable<PlayerInfo> Players()
        {return(NetworkServer.active?NetworkServer.spawned:NetworkClient.spawned).Values.Select(x=>x.GetComponent<PlayerInfo>()).Where(x=>x!=null);}
        /// <summary>
        /// One roulette draw over native entries plus enabled custom items. Native entries exclude
        /// item 0 and custom types, and six listed types have their weight multiplied by quality.
        /// For example, Hook 10 at quality 0.5 counts as 5, Airhorn 20 counts as 20 and a custom
        /// item 15 counts as 15, for a total of 40. With r=0.6×40=24, Hook leaves 19 and Airhorn
        /// takes it below zero, so Airhorn is picked. Returns false, letting the native draw run,
        /// when off or when no custom weight is positive.
        /// </summary>
        internal bool TrySelect(ItemPool pool,ref ItemType result,float quality)
        {
         if(!HostEnabled||!Playing)return false;
         Registry.EnsureRegistered();
         var custom=Registry.Items.Where(d=>Setting(d.Enabled)&&Setting(d.Weight)>0).ToArray();if(custom.Length==0)return false;
         var native=pool.SpawnChances.Where(x=>x.item!=0&&Registry.Get(x.item)==null).ToArray();
         // Negative native weights count as zero, in both the total and the walk below.
         double r=random.NextDouble()*((native.Sum(x=>Mathf.Max(0,x.spawnChanceWeight)*((x.item==ItemType.Hook||x.item==ItemType.RubberHarpoon||x.item==ItemType.ElectromagnetShield||x.item==ItemType.FireRocketLauncher||x.item==ItemType.SlingShotTrick||x.item==ItemType.Car)?quality:1)))+custom.Sum(d=>Setting(d.Weight)));
         foreach(var x in native){r-=Mathf.Max(0,x.spawnChanceWeight)*((x.item==ItemType.Hook||x.item==ItemType.RubberHarpoon||x.item==ItemType.ElectromagnetShield||x.item==ItemType.FireRocketLauncher||x.item==ItemType.SlingShotTrick||x.item==ItemType.Car)?quality:1);if(r<0){result=x.item;return true;}}
         foreach(var d in custom){r-=Setting(d.Weight);if(r<0){result=d.Type;log($"Native pickup selected {d.Id}");return true;}}
         // If rounding leaves r non-negative after every entry, the last custom item is taken.
         result=custom[custom.Length-1].Type;return true;
        }
        /// <summary>
        /// Returns false, skipping the native draw, only when TrySelect produced an item.
        /// </summary>
        static bool SelectCustomItem(ItemPool __instance,ref ItemType __result)
        {var r=Current;return r==null||!r.TrySelect(__instance,ref __result,r.itemQuality());}
        /// <summary>
        /// Per-frame driver. A pending diagnostic check and the client hello poll run first. A
        /// scene or hole change then triggers full cleanup. Gravity.Apply runs even when gameplay
        /// is off. Effects tick only while on, and the host sends snapshots and everyone refreshes
        /// held visuals at most every 0.1 s.
        /// </summary>
        internal void Tick()
        {
         if(Faulted)return;
         TickDiagnostics();PollHost();
         int scene=UnityEngine.SceneManagement.SceneManager.GetActiveScene().handle;
         if(this.scene!=scene||hole!=CourseManager.CurrentHoleCourseIndex)
         {Cleanup("scene/hole changed");this.scene=scene;hole=CourseManager.CurrentHoleCourseIndex;}
         bool on=Enabled&&Playing;
         // Acts only on transitions. Turning off cleans up, and the host sends a snapshot
         // immediately so clients see the flag change without waiting for the periodic one.
         if(on!=lastEnabled){if(!on)Cleanup("disabled or hole ended");log($"Master gameplay {(on?"ON (host authority)":"OFF")}");lastEnabled=on;if(NetworkServer.active)SendState();}
         Gravity.Apply();if(!on)return;Registry.EnsureRegistered();
         TickCapture();TickGravity();TickGreen();TickBlowerInput();
         if(NetworkServer.active&&NetworkTime.time>=nextState){nextState=NetworkTime.time+.1;SendState();}
         if(NetworkTime.time>=nextVisualScan){nextVisualScan=NetworkTime.time+.1;RefreshHeld();}
         AnimateVisuals();
        }
        /// <summary>
        /// Physics work runs only on the host; clients see its results through snapshots and kind 1
        /// and kind 2 packets.
        /// </summary>
        internal void FixedTick()
        {
         if(Enabled&&Playing&&NetworkServer.active){TickBlowerForces();TickProjectiles();}
        }
        /// <summary>
        /// Held visuals by player netId, with heldIds recording which item each one shows so a
        /// changed item rebuilds the visual.
        /// </summary>
        readonly Dictionary<uint,GameObject> held=new Dictionary<uint,GameObject>();
        readonly Dictionary<uint,string> heldIds=new Dictionary<uint,string>();
        /// <summary>
        /// Every 0.1 s each spawned player gets a hand-mounted visual for an equipped custom item.
        /// Hidden players get none. A leaf blower aims while its blower entry is still live, and
        /// the animation also knows whether the player carries an occupied ball. Visuals of players
        /// no longer spawned are removed at the end.
        /// </summary>
        void RefreshHeld()
        {
         foreach(var p in Players())
         {
          var equipped=p.Inventory.GetEffectivelyEquippedItem();var d=p.Movement.IsVisible?Registry.Get(equipped):null;
          if(d==null){RemoveHeld(p.netId);continue;}
          GameObject visual;
          // held and heldIds are always written and removed together, so the heldIds lookup
          // succeeds whenever held has the key.
          if(!held.TryGetValue(p.netId,out visual)||visual==null||heldIds[p.netId]!=d.Id)
          {
           RemoveHeld(p.netId);visual=Registry.Assets.Create(d.Id);held[p.netId]=visual;heldIds[p.netId]=d.Id;
           d.Mount(visual.transform,p.RightHandEquipmentSwitcher.transform);
          }
          Blower blower;
          bool blowing=blowers.TryGetValue(p.netId,out blower)&&blower.Until>NetworkTime.time&&
            d.Id=="leaf_blower";
          visual.GetComponent<HeldItemPose>().SetAim(blowing?blower.Direction:Vector3.zero);
          int slot;Registry.Assets.Animate(visual,CarrierSlot(p.netId,out slot),blowing);
         }
         foreach(uint id in held.Keys.Where(id=>Player(id)==null).ToArray())RemoveHeld(id);
        }
        /// <summary>
        /// Removes both dictionary entries even when the visual has already been destroyed.
        /// </summary>
        void RemoveHeld(uint id)
        {
         GameObject v;
         if(held.TryGetValue(id,out v)&&v!=null)UnityEngine.Object.Destroy(v);held.Remove(id);heldIds.Remove(id);
        }
        void BeforeSceneChange(){Cleanup("before scene unload");}
        void AnimateVisuals(){AnimateGreen();AnimateGravity();}
        #region Testing
        /// <summary>
        /// Host-only grant through the native ServerTryAddItem with the definition's uses, then
        /// selects the free slot that HasSpaceForItem reported.
        /// </summary>
        internal void Force(string id)
        {
         if(!HostEnabled)throw new InvalidOperationException("Enable Custom Items in host setup first");
         Registry.EnsureRegistered();
         CustomItemDefinition d=Registry.Get(id)??throw new ArgumentException("Unknown stable item id");
         var host=GameManager.LocalPlayerInfo;int slot;
         if(!host.Inventory.HasSpaceForItem(out slot))throw new InvalidOperationException("Inventory full");
         if(!host.Inventory.ServerTryAddItem(d.Type,d.Uses))throw new InvalidOperationException("Native grant rejected");
         host.Inventory.TrySelectItemSlot(slot,false);
         log($"Forced native grant {id}");
        }
        /// <summary>
        /// Clears a pending diagnostic and runs its undo first, so the pickup test's weight
        /// overrides are restored. Then captures, green, gravity, blowers and held visuals are torn
        /// down. On the server every custom item is stripped from every inventory. A snapshot goes
        /// out when the server handler is registered.
        /// </summary>
        internal void Cleanup(string reason)
        {
         diagnosticCheck=null;
         diagnosticUndo?.Invoke();diagnosticUndo=null;
         CleanupCapture(reason);
         CleanupGreen();CleanupGravity();blowers.Clear();
         foreach(uint id in held.Keys.ToArray())RemoveHeld(id);
         if(NetworkServer.active)foreach(var p in Players())
          for(int i=0;i<p.Inventory.slots.Count;i++)
           if(Registry.Get(p.Inventory.slots[i].itemType)!=null)Consume(p.Inventory,i);
         if(NetworkServer.active&&serverRegistered)SendState();
        }
        /// <summary>
        /// Removes the item through the private RemoveItemAt, looked up by reflection on every
        /// call.
        /// </summary>
        internal void Consume(PlayerInventory inventory,int slot)
        {
         var method=AccessTools.DeclaredMethod(typeof(PlayerInventory),"RemoveItemAt");
         method.Invoke(inventory,new object[]{slot,false,true});
        }
        internal void Notify(string text)
        {
         notice(text);log(text);
        }
        /// <summary>
        /// Unsubscribes first. Cleanup runs in try so that the finally block always restores menu
        /// state, stops networking, disposes the registry and removes every patch this Harmony
        /// instance applied.
        /// </summary>
        public void Dispose()
        {
         BNetworkManager.WillChangeScene-=BeforeSceneChange;
         try{Cleanup("plugin shutdown");}
         finally{ClearNativeWeights();StopNetworking();Registry.Dispose();itemHarmony.UnpatchSelf();if(Current==this)Current=null;}
        }
        /// <summary>
        /// Takes one snapshot of every CustomItems section. While it exists, Setting returns the
        /// snapshot values, so config edits do not reach the running course. Repeat calls keep the
        /// first snapshot.
        /// </summary>
        internal void PreserveSettingsUntilNextCourse()
        {
         if(resetSettings==null)
          resetSettings=new ResetSettingsSnapshot(itemConfig,s=>s=="CustomItems"||s.StartsWith("CustomItems."));
        }
        internal void UseNextCourseSettings(){resetSettings=null;}
        /// <summary>
        /// Menu and diagnostic code read entry.Value directly, so they see live config even while a
        /// snapshot is active.
        /// </summary>
        T Setting<T>(ConfigEntry<T> entry){return resetSettings==null?entry.Value:resetSettings.Read(entry);}
        #endregion
        #region Range behavior
        void ConfigureRangeWeights(Harmony harmony)
        {
         harmony.Patch(AccessTools.Method(typeof(ItemSpawnerSettings),nameof(ItemSpawnerSettings.GetRandomItemFor)),
          prefix:new HarmonyMethod(typeof(CustomItemRuntime),nameof(SelectRangeItem)));
        }
        /// <summary>
        /// On the driving range with the host enabled, any spawner settings other than the match's
        /// two are swapped. A pool made only of Taser and Airhorn maps to the mobility settings;
        /// everything else, including an empty pool, maps to the main item settings.
        /// </summary>
        ItemSpawnerSettings RangeSettings(ItemSpawnerSettings settings,PlayerInfo player)
        {
         if(!HostEnabled||!DrivingRangeManager.HasInstance||!MatchSetupRules.HasInstance)return settings;
         var rules=MatchSetupRules.Instance;
         if(settings==rules.itemSpawnerSettings||settings==rules.mobilityItemSpawnerSettings)return settings;
         var entries=settings.ItemPools.SelectMany(p=>p.pool.SpawnChances).Where(e=>e.item!=ItemType.None).ToArray();
         bool onlyTurret=entries.Length>0&&entries.All(e=>e.item==ItemType.Taser||e.item==ItemType.Airhorn);
         return onlyTurret?rules.mobilityItemSpawnerSettings:rules.itemSpawnerSettings;
        }
        /// <summary>
        /// The recursive GetRandomItemFor hits this prefix again, and then RangeSettings returns
        /// the same object, so the native method runs on the match settings.
        /// </summary>
        static bool SelectRangeItem(ItemSpawnerSettings __instance,PlayerInfo player,ref ItemType __result)
        {
         var runtime=Current;if(runtime==null)return true;
         var selected=runtime.RangeSettings(__instance,player);if(selected==__instance)return true;
         __result=selected.GetRandomItemFor(player);return false;
        }
        #endregion
        #region Gravity Swapper
        /// <summary>
        /// gravityRanges holds eight entries in names order: low, extreme low, high and extreme
        /// high, each as a min/max pair.
        /// </summary>
        ConfigEntry<float> gravityWarning,gravityDuration,extremeChance;readonly List<ConfigEntry<float>> gravityRanges=new List<ConfigEntry<float>>();
        /// <summary>
        /// Applied marks events already pushed to SharedGravity, so Override is called once per
        /// event.
        /// </summary>
        sealed class GravityEvent{internal string Id;internal double Start,End;internal float Total;internal bool Applied;}
        readonly List<GravityEvent> gravityEvents=new List<GravityEvent>();GameObject gravityVisual;
        void ConfigureGravity(ConfigFile c)
        {
         gravityWarning=c.Bind("CustomItems.gravity_swapper","WarningSeconds",CustomItemDefaults.GravityWarning,new ConfigDescription("Global activation warning.",new AcceptableValueRange<float>(1f,3f)));
         gravityDuration=c.Bind("CustomItems.gravity_swapper","DurationSeconds",CustomItemDefaults.GravityDuration,new ConfigDescription("TOTAL override duration.",new AcceptableValueRange<float>(2f,10f)));
         extremeChance=c.Bind("CustomItems.gravity_swapper","ExtremeChance",CustomItemDefaults.ExtremeChance,new ConfigDescription("Probability of an extreme instead of common range.",new AcceptableValueRange<float>(0f,1f)));
         var names=new[]{"LowMin","LowMax","ExtremeLowMin","ExtremeLowMax","HighMin","HighMax","ExtremeHighMin","ExtremeHighMax"};var defaults=CustomItemDefaults.GravityRanges;
         // Every range bound is limited to between 0.2 and 5 times, the same range ReadGravity
         // accepts for Total.
         for(int i=0;i<names.Length;i++)gravityRanges.Add(c.Bind("CustomItems.gravity_swapper",names[i],defaults[i],new ConfigDescription("Host random distribution range.",new AcceptableValueRange<float>(.2f,5f))));
        }
        /// <summary>
        /// Picks low (index 0) or high (index 4) with equal odds, then adds 2 for the extreme pair
        /// with probability extremeChance; high plus extreme gives index 6. Total is uniform
        /// between the pair's smaller and larger bound, rounded to hundredths. The event starts
        /// after the warning and lasts the configured duration. The 32-event cap matches what
        /// ReadGravity accepts.
        /// </summary>
        void StartGravity()
        {
         if(gravityEvents.Count>=32)throw new InvalidOperationException("Gravity event capacity reached");
         int index=(random.Next(2)==0?0:4)+(random.NextDouble()<Setting(extremeChance)?2:0);
         float a=Setting(gravityRanges[index]),b=Setting(gravityRanges[index+1]);
         var e=new GravityEvent{Id="custom.gravity_swapper."+Guid.NewGuid().ToString("N"),
          Start=NetworkTime.time+Setting(gravityWarning),Total=Mathf.Round((Math.Min(a,b)+(float)random.NextDouble()*Math.Abs(b-a))*100f)/100f};
         e.End=e.Start+Setting(gravityDuration);gravityEvents.Add(e);Notify($"GRAVITY SHIFT in {Setting(gravityWarning):F1}s");
        }
        /// <summary>
        /// Runs on host and clients over their own lists; clients get events from snapshots. An
        /// event past its end is removed even if it was never applied. Otherwise it is applied once
        /// when its start arrives, with priority 1000 and its end time.
        /// </summary>
        void TickGravity()
        {
         foreach(var e in gravityEvents.ToArray())
         {
          if(NetworkTime.time>=e.End)
          {
           Gravity.Remove(e.Id);gravityEvents.Remove(e);Notify($"GRAVITY: {Gravity.Effective:F2}x (resolved)");log($"Gravity override removed {e.Id}\n{Gravity.Inspect()}");
           continue;
          }
          if(!e.Applied&&NetworkTime.time>=e.Start)
          {
           e.Applied=true;Gravity.Override(e.Id,e.Total,1000,e.End);Notify($"GRAVITY: {e.Total:F2}x");log(Gravity.Inspect());
          }
         }
        }
        /// <summary>
        /// The event with the latest start drives a single ring visual: below 1x it is cyan, rises
        /// and grows; otherwise it is orange, falls and shrinks. At Time.time 0.25 a low event puts
        /// it 0.8 above the player at scale 1.25. The colour is fixed when the visual is created.
        /// </summary>
        void AnimateGravity()
        {
         var e=gravityEvents.OrderByDescending(x=>x.Start).FirstOrDefault();
         if(e==null){if(gravityVisual!=null)UnityEngine.Object.Destroy(gravityVisual);return;}
         var player=GameManager.LocalPlayerInfo;if(player==null)return;
         if(gravityVisual==null)gravityVisual=Registry.Assets.Rings("Gravity shift",e.Total<1f?new Color(.3f,.9f,1,.45f):new Color(1,.65f,.2f,.45f),2f);
         gravityVisual.transform.position=player.transform.position+Vector3.up*(e.Total<1f?.3f+Mathf.Repeat(Time.time*2,2):2.3f-Mathf.Repeat(Time.time*2,2));
         gravityVisual.transform.localScale=Vector3.one*(e.Total<1f?1+Mathf.Repeat(Time.time,1):2-Mathf.Repeat(Time.time,1));
        }
        /// <summary>
        /// Removes every override this runtime registered before forgetting the events.
        /// </summary>
        void CleanupGravity()
        {
         foreach(var e in gravityEvents)Gravity.Remove(e.Id);gravityEvents.Clear();
         if(gravityVisual!=null)UnityEngine.Object.Destroy(gravityVisual);
        }
        /// <summary>
        /// Wire order per event is id, start, end, total after the count.
        /// </summary>
        void WriteGravity(BinaryWriter w)
        {
         w.Write(gravityEvents.Count);
         foreach(var e in gravityEvents){w.Write(e.Id);w.Write(e.Start);w.Write(e.End);w.Write(e.Total);}
        }
        /// <summary>
        /// Each event is validated, and any bad field throws. New ids are added with a notice;
        /// known ids keep their local Applied state. Ids missing from the snapshot lose their
        /// override and are dropped.
        /// </summary>
        void ReadGravity(BinaryReader r)
        {
         int count=Count(r,32);var ids=new HashSet<string>();
         for(int i=0;i<count;i++)
         {
          string id=r.ReadString();double start=r.ReadDouble(),end=r.ReadDouble();float total=r.ReadSingle();
          if(id.Length>96||float.IsNaN(total)||total<.2f||total>5f||double.IsNaN(start)||double.IsInfinity(start)||double.IsNaN(end)||
            double.IsInfinity(end)||end<start)throw new InvalidDataException();
          ids.Add(id);var e=gravityEvents.FirstOrDefault(x=>x.Id==id);
          if(e==null){gravityEvents.Add(e=new GravityEvent{Id=id,Start=start,End=end,Total=total});Notify("GRAVITY SHIFT incoming");}
         }
         foreach(var old in gravityEvents.Where(x=>!ids.Contains(x.Id)).ToArray()){Gravity.Remove(old.Id);gravityEvents.Remove(old);}
        }
        #endregion
        #region Green Protector
        ConfigEntry<float> greenRadius,greenWarning,greenDuration;
        /// <summary>
        /// greenId "" means no dome; greenOwner 0 means no known deployer. greenStart is when
        /// collision turns on and greenEnd is when everything is removed.
        /// </summary>
        uint greenOwner;string greenId="";Vector3 greenCenter;float greenSize;double greenStart,greenEnd;
        GameObject greenVisual,greenColliders;
        void ConfigureGreen(ConfigFile c)
        {
         greenRadius=c.Bind("CustomItems.green_protector","FallbackRadius",CustomItemDefaults.GreenRadius,new ConfigDescription("Used if the current hole has no reliable green spline.",new AcceptableValueRange<float>(4f,30f)));
         greenWarning=c.Bind("CustomItems.green_protector","WarningSeconds",CustomItemDefaults.GreenWarning,new ConfigDescription("Warning before solid collision.",new AcceptableValueRange<float>(1f,2f)));
         greenDuration=c.Bind("CustomItems.green_protector","DurationSeconds",CustomItemDefaults.GreenDuration,new ConfigDescription("Solid neutral barrier lifetime.",new AcceptableValueRange<float>(3f,15f)));
        }
        /// <summary>
        /// Only one dome at a time, and there must be a main hole; on refusal the caller keeps the
        /// item. The dome centres on the hole with the configured radius. If a green spline
        /// contains the hole, the radius becomes the farthest of 64 samples from the hole in the
        /// horizontal plane plus 1.5, used only when that distance is between 2 and 40. A farthest
        /// sample at 12 gives a 13.5 dome.
        /// </summary>
        bool StartGreen(PlayerInfo deployer=null)
        {
         if(greenId!=""){Notify("Green Protector already deployed — item retained");return false;}
         var hole=GolfHoleManager.MainHole;if(hole==null){Notify("No active green — item retained");return false;}
         greenCenter=hole.transform.position;
         greenSize=Setting(greenRadius);
         if(BoundsManager.HasInstance)
         {
          var bounds=AccessTools.Field(typeof(BoundsManager),"greenBounds").GetValue(BoundsManager.Instance) as UnityEngine.Splines.SplineContainer;
          if(bounds!=null)
          {
           foreach(var spline in bounds.Splines)
           {
            var points=new Vector3[64];float r=0;
            // Samples are in world space, and only x and z count toward the radius.
            for(int i=0;i<points.Length;i++){points[i]=bounds.transform.TransformPoint(UnityEngine.Splines.SplineUtility.EvaluatePosition(spline,i/64f));r=Mathf.Max(r,new Vector2(points[i].x-greenCenter.x,points[i].z-greenCenter.z).magnitude);}
            bool inside=false;
            // Even-odd crossing test: each edge from sample j to sample i that straddles the
            // hole's z, with the hole left of the crossing x, flips inside.
            for(int i=0,j=63;i<64;j=i++)if((points[i].z>greenCenter.z)!=(points[j].z>greenCenter.z)&&greenCenter.x<(points[j].x-points[i].x)*(greenCenter.z-points[i].z)/(points[j].z-points[i].z)+points[i].x)inside=!inside;
            if(inside&&r>=2&&r<=40){greenSize=r+1.5f;break;}
           }
          }
         }
         // Ownership falls back to the local player when no deployer is passed, as in the
         // diagnostic stacking check.
         greenOwner=deployer!=null?deployer.netId:GameManager.LocalPlayerInfo!=null?GameManager.LocalPlayerInfo.netId:0;
         greenId=Guid.NewGuid().ToString("N");
         greenStart=NetworkTime.time+Setting(greenWarning);greenEnd=greenStart+Setting(greenDuration);
         Notify("GREEN PROTECTOR deploying — return to sender");
         return true;
        }
        /// <summary>
        /// The host ends the dome if the deployer disconnects, and every machine ends it at
        /// greenEnd. The visual appears on the first tick, and the solid collider is built only
        /// after the warning, on the terrain-addition layer. Clients build their own collider from
        /// snapshot data.
        /// </summary>
        void TickGreen()
        {
         if(greenId=="")return;
         if(NetworkServer.active&&greenOwner!=0&&Player(greenOwner)==null){log($"Green Protector deployer disconnected {greenId}");CleanupGreen();return;}
         if(NetworkTime.time>=greenEnd){log($"Green Protector expired {greenId}");CleanupGreen();return;}
         if(greenVisual==null)
         {
          greenVisual=Registry.Assets.Barrier(greenSize);
          greenVisual.transform.position=greenCenter;log($"Green Protector created {greenId} radius={greenSize}");
         }
         if(NetworkTime.time>=greenStart&&greenColliders==null)
         {
          greenColliders=new GameObject("CustomItems.GreenProtector.Colliders");
          greenColliders.transform.position=greenCenter;
          greenColliders.layer=GameManager.LayerSettings.TerrainAdditionLayer;
          var mesh=Registry.Assets.BarrierCollision(greenSize);
          // The generated mesh is handed to an OwnedMesh on the same object as well as to the
          // collider.
          greenColliders.AddComponent<Assets.OwnedMesh>().Mesh=mesh;
          var col=greenColliders.AddComponent<MeshCollider>();col.sharedMesh=mesh;
          col.sharedMaterial=Registry.Assets.BarrierPhysics;
          log($"Green Protector collision active {greenId}");
         }
        }
        /// <summary>
        /// Opacity and pulse follow the time left. During the warning the height scale grows from
        /// 0.2 to 1; with a 2 s warning and 1 s remaining it is 0.2+0.8×0.5=0.6.
        /// </summary>
        void AnimateGreen()
        {
         if(greenVisual==null)return;double now=NetworkTime.time;double left=greenEnd-now;
         Registry.Assets.TintBarrier(greenVisual,GreenFieldEnvelope.Opacity(left),GreenFieldEnvelope.Pulse(left));
         greenVisual.transform.localScale=new Vector3(1,now<greenStart?.2f+.8f*(1-(float)(greenStart-now)/Setting(greenWarning)):1,1);
        }
        /// <summary>
        /// The collider object is deactivated before Destroy because Unity destroys objects only at
        /// the end of the frame, and the dome must stop colliding at once.
        /// </summary>
        void CleanupGreen()
        {
         if(greenColliders!=null){greenColliders.SetActive(false);UnityEngine.Object.Destroy(greenColliders);}
         if(greenVisual!=null)UnityEngine.Object.Destroy(greenVisual);
         greenColliders=greenVisual=null;greenId="";greenOwner=0;
        }
        /// <summary>
        /// The id is always written; centre, size and times follow only for an active dome, and
        /// ReadGreen reads them under the same condition.
        /// </summary>
        void WriteGreen(BinaryWriter w)
        {
         w.Write(greenId);
         if(greenId=="")return;
         Vector(w,greenCenter);w.Write(greenSize);w.Write(greenStart);w.Write(greenEnd);
        }
        /// <summary>
        /// A different id drops the local dome so it is rebuilt with the new geometry; an empty id
        /// leaves nothing. The fields are assigned before the id and size are validated.
        /// </summary>
        void ReadGreen(BinaryReader r)
        {
         string id=r.ReadString();
         if(id!=greenId)CleanupGreen();
         if(id=="")return;
         greenId=id;greenCenter=Vector(r);greenSize=r.ReadSingle();greenStart=r.ReadDouble();greenEnd=r.ReadDouble();
         if(id.Length!=32||greenSize<2||greenSize>45)throw new InvalidDataException();
        }
        /// <summary>
        /// Reflection needs HostEnabled, so it only happens on the host, and only while the
        /// collider exists inside the dome's time window.
        /// </summary>
        bool ReflectionActive=>HostEnabled&&greenColliders!=null&&NetworkTime.time>=greenStart&&NetworkTime.time<greenEnd;
        static readonly FieldInfo projectileVelocity=AccessTools.Field(typeof(Hittable),"previousVelocity");
        static readonly MethodInfo becomeProjectile=AccessTools.Method(typeof(Hittable),"BecomeSwingProjectile");
        static readonly MethodInfo setProjectileTarget=AccessTools.Method(typeof(Hittable),"ServerSetHomingTargetHittable");
        static readonly FieldInfo rocketPrevious=AccessTools.Field(typeof(Rocket),"previousPosition");
        static readonly FieldInfo rocketRadius=AccessTools.Field(typeof(Rocket),"collisionRadius");
        static readonly FieldInfo rocketShootCollider=AccessTools.Field(typeof(Rocket),"shootCollider");
        static readonly FieldInfo rocketTimestamp=AccessTools.Field(typeof(Rocket),"launchOrReflectionTimestamp");
        static readonly FieldInfo rocketReflected=AccessTools.Field(typeof(Rocket),"isReflected");
        static readonly RaycastHit[] greenRocketHits=new RaycastHit[32];
        void ConfigureGreenReflection(Harmony harmony)
        {
         harmony.Patch(AccessTools.Method(typeof(Hittable),"OnCollisionEnter"),
          prefix:new HarmonyMethod(typeof(CustomItemRuntime),nameof(GreenObjectCollision)));
         harmony.Patch(AccessTools.Method(typeof(Rocket),"OnFixedBUpdate"),
          prefix:new HarmonyMethod(typeof(CustomItemRuntime),nameof(GreenRocketUpdate)));
        }
        /// <summary>
        /// Handles a dynamic non-player hittable hitting the dome when a swing player or golf ball
        /// owner is responsible. Its previousVelocity is turned toward that player, scaled by the
        /// shield reflect factor and capped at max power hit speed times one plus overcharge. The
        /// object becomes a swing projectile credited to the deployer, and any homing target is
        /// switched to the sender. Returning false skips the native collision handler.
        /// </summary>
        static bool GreenObjectCollision(Hittable __instance,Collision collision)
        {
         var runtime=Current;
         if(runtime==null||!runtime.ReflectionActive||collision.contactCount==0||collision.collider.gameObject!=runtime.greenColliders)return true;
         var entity=__instance.AsEntity;
         if(entity==null||entity.IsPlayer||entity.Rigidbody==null||entity.Rigidbody.isKinematic)return true;
         var player=__instance.ResponsibleSwingProjectilePlayer;
         if(player==null&&entity.IsGolfBall)player=entity.AsGolfBall.Owner;
         if(player==null)return true;
         var velocity=(Vector3)projectileVelocity.GetValue(__instance);
         // Objects nearly at rest, below 0.1 speed, are left to native handling.
         if(velocity.sqrMagnitude<.01f)return true;
         var contact=collision.GetContact(0);var normal=contact.normal;
         // The normal is flipped to face against the incoming motion, so ReturnDirection can test
         // "away from the wall".
         if(Vector3.Dot(velocity,normal)>0)normal=-normal;
         var direction=ReturnDirection(velocity,normal,player.transform.position+Vector3.up-contact.point);
         float speed=Mathf.Min(velocity.magnitude*GameManager.ItemSettings.ElectromagnetShieldProjectileNonHomingReflectSpeedFactor,
          __instance.SwingSettings.MaxPowerSwingHitSpeed*(1+GameManager.GolfSettings.MaxSwingOvercharge));
         entity.Rigidbody.linearVelocity=direction*speed;
         var deployer=Player(runtime.greenOwner);
         becomeProjectile.Invoke(__instance,new object[]{deployer!=null?deployer.AsGolfer:player,true});
         if(__instance.HasHomingTargetHittable)setProjectileTarget.Invoke(__instance,new object[]{player.PlayerInfo.AsHittable});
         __instance.NetworkswingHitPosition=__instance.transform.position;__instance.NetworksideSpin=0;
         runtime.log($"Green Protector returned {entity.name} to sender; speed={speed:0.0}");return false;
        }
        /// <summary>
        /// Prefers aiming straight at the sender when that direction leaves the surface by more
        /// than 0.05 in dot product; otherwise, or with no usable sender vector, it mirrors the
        /// incoming direction. A sender on the far side of the dome wall gives a negative dot and
        /// so a mirror bounce.
        /// </summary>
        static Vector3 ReturnDirection(Vector3 incoming,Vector3 normal,Vector3 toSender)
        {
         var preferred=toSender.sqrMagnitude>.01f?toSender.normalized:Vector3.Reflect(incoming,normal).normalized;
         return Vector3.Dot(preferred,normal)>.05f?preferred:Vector3.Reflect(incoming,normal).normalized;
        }
        /// <summary>
        /// Host-only. Repeats the rocket's own sweep from its previous to current position, and
        /// reflects it only when the nearest relevant hit is the dome. It skips the rocket's
        /// children, its shoot collider and, for 0.25 s after launch or reflection, the launcher.
        /// The rocket is turned toward the launcher, pushed out by radius plus 0.12, set to home on
        /// the launcher, credited to the deployer and marked reflected. Returning false skips the
        /// native update for that step.
        /// </summary>
        static bool GreenRocketUpdate(Rocket __instance)
        {
         var runtime=Current;
         if(runtime==null||!runtime.ReflectionActive||!__instance.isServer)return true;
         var body=__instance.GetComponent<Entity>().Rigidbody;
         var previous=(Vector3)rocketPrevious.GetValue(__instance);var travel=body.position-previous;float distance=travel.magnitude;
         if(distance<.0001f)return true;
         int count=Physics.SphereCastNonAlloc(previous,(float)rocketRadius.GetValue(__instance),travel/distance,
          greenRocketHits,distance,GameManager.LayerSettings.RocketHittablesMask,QueryTriggerInteraction.Ignore);
         // A full buffer may hide the nearest hit, so native handling proceeds.
         if(count==greenRocketHits.Length)return true;
         var hit=new RaycastHit();float best=float.MaxValue;
         for(int i=0;i<count;i++)
         {
          var h=greenRocketHits[i];
          if(h.collider.transform.IsChildOf(__instance.transform)||h.collider==(Collider)rocketShootCollider.GetValue(__instance))continue;
          if(__instance.Launcher!=null&&Time.timeAsDouble-(double)rocketTimestamp.GetValue(__instance)<.25&&
           h.collider.GetComponentInParent<PlayerInfo>()==__instance.Launcher)continue;
          if(h.distance<best){hit=h;best=h.distance;}
         }
         if(hit.collider==null||hit.collider.gameObject!=runtime.greenColliders)return true;
         var player=__instance.Networklauncher;
         var normal=hit.normal;if(Vector3.Dot(body.linearVelocity,normal)>0)normal=-normal;
         var direction=ReturnDirection(body.linearVelocity,normal,player!=null?player.transform.position+Vector3.up-hit.point:Vector3.zero);
         body.linearVelocity=direction*body.linearVelocity.magnitude;
         body.position=hit.point+normal*((float)rocketRadius.GetValue(__instance)+.12f);__instance.transform.position=body.position;
         __instance.NetworkhomingTargetHittable=player!=null?player.AsHittable:null;
         var deployer=Player(runtime.greenOwner);if(deployer!=null)__instance.Networklauncher=deployer;
         // Resetting the timestamp and previous position makes the next sweep start from the
         // pushed-out point and restarts the launcher grace window.
         rocketReflected.SetValue(__instance,true);rocketTimestamp.SetValue(__instance,Time.timeAsDouble);
         rocketPrevious.SetValue(__instance,body.position);runtime.log("Green Protector returned native rocket to sender");return false;
        }
        #endregion
        #region Leaf Blower
        /// <summary>
        /// blowerHits caps one pulse at 128 colliders; blowerBodies dedupes rigidbodies with
        /// several colliders.
        /// </summary>
        readonly UnityEngine.Collider[] blowerHits=new UnityEngine.Collider[128];
        readonly HashSet<Rigidbody> blowerBodies=new HashSet<Rigidbody>();
        /// <summary>
        /// Until is refreshed by each accepted use; NextForce paces force pulses at 0.1 s.
        /// </summary>
        sealed class Blower{internal int Slot;internal Vector3 Direction;internal double Until;internal double NextForce;}
        readonly Dictionary<uint,Blower> blowers=new Dictionary<uint,Blower>();
        ConfigEntry<float> blowerRange,blowerAcceleration;double nextBlowerInput;
        void ConfigureBlower(ConfigFile c)
        {
         blowerRange=c.Bind("CustomItems.leaf_blower","Range",CustomItemDefaults.BlowerRange,new ConfigDescription("Cone range in metres.",new AcceptableValueRange<float>(3f,20f)));
         blowerAcceleration=c.Bind("CustomItems.leaf_blower","PlayerAcceleration",CustomItemDefaults.BlowerAcceleration,new ConfigDescription("Player acceleration, with distance falloff.",new AcceptableValueRange<float>(5f,40f)));
        }
        /// <summary>
        /// Each accepted use keeps the blower alive for 0.18 s. Held input sends a use every 0.1 s,
        /// so the window stays open while the swing input is held and lapses soon after release.
        /// </summary>
        void StartBlower(PlayerInfo p,int slot,Vector3 direction)
        {
         Blower b;
         if(!blowers.TryGetValue(p.netId,out b))
         {blowers[p.netId]=b=new Blower();log($"Leaf Blower started owner={p.netId}");}
         b.Slot=slot;b.Direction=direction;b.Until=NetworkTime.time+.18;
        }
        /// <summary>
        /// Local input side: while an eligible, uncaptured local player has the leaf blower
        /// equipped and swing input above 0.05, a use is sent at most every 0.1 s.
        /// </summary>
        void TickBlowerInput()
        {
         PollHost();
         var p=GameManager.LocalPlayerInfo;
         if(p==null||!Eligible(p)||IsCaptured(p.netId))return;
         var equipped=Registry.Get(p.Inventory.GetEffectivelyEquippedItem());
         if(equipped?.Id!="leaf_blower")return;
         if(PlayerInput.Controls.Gameplay.Swing.ReadValue<float>()>.05f&&NetworkTime.time>=nextBlowerInput)
         {nextBlowerInput=NetworkTime.time+.1;SendUse(p.Inventory.EquippedItemIndex);}
        }
        /// <summary>
        /// Host pulse every 0.1 s per live blower. Pushes non-kinematic bodies inside a cone of cos
        /// 0.86, about 31 degrees, within range and in line of sight, with linear distance falloff.
        /// Each pulse spends one use. With acceleration 20, range 10 and distance 4, scale is
        /// 20×0.6×0.1=1.2 velocity change; a golf ball gets 0.54, and a 6-mass body gets
        /// 1.2×0.5=0.6.
        /// </summary>
        void TickBlowerForces()
        {
         foreach(var pair in blowers.ToArray())
         {
          var p=Player(pair.Key);var b=pair.Value;
          // A blower is dropped when its owner is gone or ineligible, its window has lapsed, or
          // its slot no longer holds the blower.
          if(p==null||!Eligible(p)||b.Until<=NetworkTime.time||b.Slot>=p.Inventory.slots.Count||
           Registry.Get(p.Inventory.slots[b.Slot].itemType)?.Id!="leaf_blower")
          {blowers.Remove(pair.Key);continue;}
          if(NetworkTime.time<b.NextForce)continue;
          b.NextForce=NetworkTime.time+.1;
          var slot=p.Inventory.slots[b.Slot];
          // The cone starts 1.1 above the player's origin and 0.65 along the aim.
          Vector3 origin=p.transform.position+Vector3.up*1.1f+b.Direction*.65f;
          float range=Setting(blowerRange);
          int count=Physics.OverlapSphereNonAlloc(origin,range,blowerHits,~0,QueryTriggerInteraction.Ignore);
          blowerBodies.Clear();
          for(int i=0;i<count;i++)
          {
           var body=blowerHits[i].attachedRigidbody;
           // Bodies parented under the blowing player are skipped so the blower does not push its
           // own user.
           if(body==null||body.isKinematic||!blowerBodies.Add(body)||body.transform.IsChildOf(p.transform))continue;
           var delta=body.worldCenterOfMass-origin;float distance=delta.magnitude;
           if(distance>range||distance<.1f||Vector3.Dot(delta/distance,b.Direction)<.86f)continue;
           RaycastHit wall;
           // Anything on the occlusion mask between origin and body, other than the body itself,
           // blocks the push.
           if(Physics.Raycast(origin,delta/distance,out wall,distance,GameManager.LayerSettings.PlayerOcclusionMask,QueryTriggerInteraction.Ignore)&&wall.rigidbody!=body)continue;
           var target=body.GetComponentInParent<PlayerInfo>();
           if(target!=null&&(!Eligible(target)||IsCaptured(target.netId)))continue;
           float scale=Setting(blowerAcceleration)*(1-distance/range)*.1f;
           // For non-player bodies the scale is 0.45 for golf balls, and 3 divided by mass clamped
           // to 0.03 to 1.5 otherwise, with mass floored at 1.
           if(target==null)
            scale*=body.GetComponentInParent<GolfBall>()!=null?.45f:Mathf.Clamp(3f/Mathf.Max(1,body.mass),.03f,1.5f);
           var force=(b.Direction+Vector3.up*.06f)*scale;
           // A remote player's push is broadcast as kind 1, and only the owning client applies it.
           // Broadcast skips the host's own connection, so a non-local player on that connection
           // is pushed directly here.
           if(target!=null&&!target.isLocalPlayer)
           {
            Broadcast(Packet(w=>{w.Write((byte)1);w.Write(target.netId);Vector(w,force);}));
            if(target.connectionToClient==NetworkServer.localConnection)body.AddForce(force,ForceMode.VelocityChange);
           }
           else body.AddForce(force,ForceMode.VelocityChange);
          }
          // The last use removes the item and the blower. Otherwise the use is validated natively
          // and the slot copy is decremented and written back into the list.
          if(slot.remainingUses<=1)
          {
           Consume(p.Inventory,b.Slot);blowers.Remove(pair.Key);log($"Leaf Blower exhausted owner={p.netId}");
          }
          else
          {
           p.Inventory.ServerValidateAndConsumeItemUse(slot.GetUsageValidationHash());
           slot.remainingUses--;p.Inventory.slots[b.Slot]=slot;
          }
         }
        }
        /// <summary>
        /// Only owner, direction and deadline travel; clients use them for the held pose, so
        /// ReadBlower leaves Slot and NextForce at their defaults.
        /// </summary>
        void WriteBlower(BinaryWriter w)
        {
         w.Write(blowers.Count);
         foreach(var b in blowers){w.Write(b.Key);Vector(w,b.Value.Direction);w.Write(b.Value.Until);}
        }
        void ReadBlower(BinaryReader r)
        {
         blowers.Clear();
         for(int n=Count(r),i=0;i<n;i++)
         {
          uint id=r.ReadUInt32();
          blowers[id]=new Blower{Direction=Vector(r),Until=r.ReadDouble()};
         }
        }
        #endregion
        #region Menu weights
        static readonly FieldInfo nativeNonzeroQueue=AccessTools.Field(typeof(MatchSetupRules),"serverEnsureItemPoolSpawnChanceNonZeroQueue");
        static readonly FieldInfo nativeSliders=AccessTools.Field(typeof(MatchSetupRules),"spawnChanceSliders");
        static readonly FieldInfo nativeInitialized=AccessTools.Field(typeof(MatchSetupRules),"isInitialized");
        static readonly FieldInfo nativeNavigation=AccessTools.Field(typeof(MatchSetupRules),"gridNavigationGroup");
        static readonly MethodInfo nativePool=AccessTools.DeclaredMethod(typeof(MatchSetupRules),"GetCurrentItemPool");
        static readonly FieldInfo nativePoolIndex=AccessTools.Field(typeof(MatchSetupRules),"currentItemPoolIndex");
        sealed class WeightRow{internal GameObject Root;internal SliderOption Slider;}
        readonly Dictionary<string,WeightRow> weightRows=new Dictionary<string,WeightRow>();
        readonly HashSet<int> customOnlyPools=new HashSet<int>();
        MatchSetupRules weightMenu;double nextWeightRefresh;bool weightUiFaulted,weightGridVisible;
        HashSet<int> poolGuardQueue;UnityEngine.Events.UnityAction resetNativeItemWeights;
        void ConfigureNativeWeights(Harmony h)
        {
         h.Patch(AccessTools.DeclaredMethod(typeof(MatchSetupRules),"Update"),
          prefix:new HarmonyMethod(typeof(CustomItemRuntime),nameof(ProtectCustomOnlyPools)),
          postfix:new HarmonyMethod(typeof(CustomItemRuntime),nameof(NativeWeightsUpdated)));
        }
        /// <summary>
        /// Host prefix on the menu's Update. While custom items with positive weight are on, pool
        /// indices queued in the native non-zero queue are parked in customOnlyPools and the queue
        /// is emptied before native Update sees it. When that stops, they are handed back. If the
        /// menu's queue object changed, parked indices first go back to the previous queue. Uses
        /// live config values.
        /// </summary>
        static void ProtectCustomOnlyPools(MatchSetupRules __instance)
        {
         var runtime=Current;if(runtime==null||!NetworkServer.active)return;
         bool masterOn=runtime.MenuMaster&&
          runtime.Registry.Items.Any(d=>d.Enabled.Value&&d.Weight.Value>0);
         if(!masterOn&&runtime.customOnlyPools.Count==0)return;
         var queue=(HashSet<int>)nativeNonzeroQueue.GetValue(__instance);
         if(!ReferenceEquals(runtime.poolGuardQueue,queue)&&runtime.poolGuardQueue!=null)
         {
          foreach(int pool in runtime.customOnlyPools)runtime.poolGuardQueue.Add(pool);
          runtime.customOnlyPools.Clear();
         }
         runtime.poolGuardQueue=queue;
         if(masterOn){foreach(int pool in queue)runtime.customOnlyPools.Add(pool);queue.Clear();return;}
         else foreach(int pool in runtime.customOnlyPools)queue.Add(pool);
         runtime.customOnlyPools.Clear();
        }
        /// <summary>
        /// Any exception permanently disables the slider integration for this runtime and removes
        /// its rows.
        /// </summary>
        static void NativeWeightsUpdated(MatchSetupRules __instance)
        {
         var runtime=Current;
         if(runtime==null||runtime.weightUiFaulted||!MatchSetupMenu.IsActive)return;
         try{runtime.RefreshNativeWeights(__instance);}
         catch(Exception ex){runtime.weightUiFaulted=true;runtime.ClearNativeWeights();
          runtime.log("Native item slider integration disabled: "+ex);}
        }
        /// <summary>
        /// The host reads its own config; a client reads the last snapshot's flags.
        /// </summary>
        bool MenuMaster=>!Faulted&&(NetworkServer.active?Registry.Master.Value:remoteEnabled);
        /// <summary>
        /// Out-of-range indices or a missing snapshot read as disabled with weight 0.
        /// </summary>
        bool MenuItemEnabled(int index)=>NetworkServer.active?Registry.Items[index].Enabled.Value:
         remoteSettings!=null&&index<remoteSettings.Length&&remoteSettings[index].Item1;
        int MenuWeight(int index)=>NetworkServer.active?Registry.Items[index].Weight.Value:
         remoteSettings==null||index>=remoteSettings.Length?0:remoteSettings[index].Item2;
        /// <summary>
        /// Throttled to 0.1 s of unscaled time unless forced. A new menu instance clears old rows
        /// and hooks the reset button. Each enabled item gets a row cloned from the native prefab,
        /// with localization disabled and its texts renamed. Rows are shown or hidden to match, and
        /// percentages for native and custom rows are recomputed against the combined total. The
        /// layout is rebuilt only when rows changed or the grid just became visible.
        /// </summary>
        void RefreshNativeWeights(MatchSetupRules menu,bool force=false)
        {
         if(menu==null||!(bool)nativeInitialized.GetValue(menu))return;
         if(!force&&Time.unscaledTimeAsDouble<nextWeightRefresh)return;
         nextWeightRefresh=Time.unscaledTimeAsDouble+.1;
         if(!ReferenceEquals(weightMenu,menu))
         {
          ClearNativeWeights();weightMenu=menu;
          resetNativeItemWeights=()=>
           {
            // Reset restores shipped custom weights only on the host and only while the master is
            // on.
            if(!NetworkServer.active||!MenuMaster)return;
            foreach(var d in Registry.Items)d.Weight.Value=(int)d.Weight.DefaultValue;
            itemConfig.Save();nextWeightRefresh=0;log("Native item chances reset: custom shipped weights restored");
           };
          menu.resetItemSpawnChancesButton.onClick.AddListener(resetNativeItemWeights);
         }
         // With the master off and every row already hidden there is nothing to update.
         if(!MenuMaster&&weightRows.Values.All(x=>x.Root!=null&&!x.Root.activeSelf))return;
         bool gridVisible=menu.itemsParent.gameObject.activeInHierarchy;
         bool layoutDirty=gridVisible&&!weightGridVisible;weightGridVisible=gridVisible;
         float customWeight=0;
         for(int item=0;item<Registry.Items.Length;item++)
         {
          int index=item;
          var d=Registry.Items[index];
          bool enabled=MenuMaster&&MenuItemEnabled(index);
          if(enabled&&!weightRows.ContainsKey(d.Id))
          {
           var go=UnityEngine.Object.Instantiate(menu.itemPrefab,menu.itemsParent,false);
           go.name="RogueGolf.ItemWeight."+d.Id;go.transform.localScale=Vector3.one;
           var slider=go.GetComponentInChildren<SliderOption>(true);
           foreach(var localized in go.GetComponentsInChildren<UnityEngine.Localization.Components.LocalizeStringEvent>(true))
            localized.enabled=false;
           foreach(var text in go.GetComponentsInChildren<TMPro.TMP_Text>(true))
            if(text!=slider.label)text.text=d.Name;
           var row=new WeightRow{Root=go,Slider=slider};weightRows.Add(d.Id,row);
           // Initialize may fire the callback with the starting value; the flag makes that call a
           // no-op so no config is written.
           bool initializing=true;
           slider.Initialize(()=>
            {
             if(initializing||!NetworkServer.active||!MenuMaster||!MenuItemEnabled(index))return;
             // The slider value is snapped to steps of 1/40 and scaled by 100; 2.51 becomes
             // round(100.4)=100, then 2.5, then 250.
             int value=Mathf.Clamp(Mathf.RoundToInt(Mathf.Round(slider.value*40)/40f*100),0,1000);
             d.Weight.Value=value;itemConfig.Save();menu.SetPreset(MatchSetupRules.Preset.Custom);
             nextWeightRefresh=0;log($"Native slider {d.Id} weight={value} (shared across item pools)");
            },MenuWeight(index)/100f);
           initializing=false;layoutDirty=true;
          }
          WeightRow current;
          if(weightRows.TryGetValue(d.Id,out current))
          {
           if(current.Root.activeSelf!=enabled){current.Root.SetActive(enabled);layoutDirty=true;}
           if(enabled)
           {
            int weight=MenuWeight(index);customWeight+=weight;
            // The slider shows the weight over 100, so it runs 0 to 10 for the full 0 to 1000.
            current.Slider.SetLimits(0,10);
            current.Slider.valueWithoutNotify=weight/100f;
            // Clients see the sliders but cannot move them.
            current.Slider.Slider.interactable=NetworkServer.active;
            menu.SetLabelGreyedOut(current.Root,weight==0);
           }
          }
         }
         // Reuse native's exact pool-selection and weight semantics. Custom-only rows
         // are deliberately additive and are not written into vanilla item configs.
         var selectedPool=(ItemPool)nativePool.Invoke(menu,null);int selectedIndex=(int)nativePoolIndex.GetValue(menu);
         // Custom weights are added to the selected pool's native total. With a native total of
         // 300 and one custom row at 100, that row shows 25% and a native 60 shows 15%.
         float totalWeight=menu.GetItemPoolTotalWeight(selectedIndex)+customWeight;var sliders=(List<SliderOption>)nativeSliders.GetValue(menu);
         for(int i=0;i<menu.itemOrder.Length&&i<sliders.Count;i++)
         {
          // Native items missing from the selected pool show 0%.
          bool hasNative=selectedPool.SpawnChances.Any(x=>x.item==menu.itemOrder[i]);
          float weight=hasNative?menu.GetWeight(selectedIndex,menu.itemOrder[i]):0;
          sliders[i].SetValueText((totalWeight>0?weight/totalWeight*100:0).ToString("0.#")+"%");
         }
         for(int index=0;index<Registry.Items.Length;index++)
         {
          WeightRow row;
          if(weightRows.TryGetValue(Registry.Items[index].Id,out row)&&row.Root.activeSelf)
           row.Slider.SetValueText((totalWeight>0?MenuWeight(index)/totalWeight*100:0).ToString("0.#")+"%");
         }
         if(layoutDirty)
         {
          LayoutRebuilder.ForceRebuildLayoutImmediate(menu.itemsParent);
          RebuildItemNavigation(menu);
          log("Native item rows refreshed: "+weightRows.Values.Count(x=>x.Root.activeSelf)+" visible");
         }
        }
        /// <summary>
        /// Returns parked pool indices to the native queue, unhooks the reset button, and destroys
        /// all rows.
        /// </summary>
        void ClearNativeWeights()
        {
         if(poolGuardQueue!=null)
         {
          foreach(int pool in customOnlyPools)poolGuardQueue.Add(pool);
          customOnlyPools.Clear();
          poolGuardQueue=null;
         }
         if(weightMenu!=null&&resetNativeItemWeights!=null)
          weightMenu.resetItemSpawnChancesButton.onClick.RemoveListener(resetNativeItemWeights);
         resetNativeItemWeights=null;
         // Rows are deactivated before Destroy so the navigation rebuild below no longer counts
         // them.
         foreach(var row in weightRows.Values)if(row.Root!=null){row.Root.SetActive(false);UnityEngine.Object.Destroy(row.Root);}
         // The menu only rebuilds rows from visible native sliders. Once our
         // dynamic rows are gone, a native-only rebuild makes its own joystick
         // model match the original grid instead of retaining stale cells.
         if(weightMenu!=null&&weightRows.Count>0)RebuildItemNavigation(weightMenu);
         weightRows.Clear();weightMenu=null;weightGridVisible=false;
        }
        /// <summary>
        /// Removes every navigation element inside the item grid and drops rows left empty. Active
        /// sliders are then re-inserted from index 2, or the row count if smaller. A visible grid
        /// is grouped by world y within 1 unit, top to bottom and left to right. A hidden grid is
        /// chunked by column count, 2 when not fixed, so 5 sliders in 2 columns make rows of 2, 2
        /// and 1.
        /// </summary>
        static void RebuildItemNavigation(MatchSetupRules menu)
        {
         var group=(GridNavigationGroup)nativeNavigation.GetValue(menu);
         foreach(var row in group.rows)
          row.elements.RemoveAll(e=>e.selectable==null||e.selectable.transform.IsChildOf(menu.itemsParent));
         group.rows.RemoveAll(r=>r.elements.Count==0);
         // Dynamic rows intentionally have no native SliderOption owner. Rebuild from
         // visible layout geometry instead of SetActive events, which happen too late
         // and can permanently leave L/R navigation bound to a hidden prototype.
         var active=new List<SliderOption>();
         foreach(Transform child in menu.itemsParent)
         {
          if(!child.gameObject.activeSelf)continue;
          var option=child.GetComponentInChildren<SliderOption>(true);
          if(option!=null)active.Add(option);
         }
         int columns=menu.itemGridLayout.constraint==GridLayoutGroup.Constraint.FixedColumnCount?
          Mathf.Max(1,menu.itemGridLayout.constraintCount):2;
         int insertAt=Math.Min(2,group.rows.Count);
         if(menu.itemsParent.gameObject.activeInHierarchy)
         {
          var ordered=active.OrderByDescending(s=>s.transform.position.y).ThenBy(s=>s.transform.position.x).ToList();
          GridNavigationGroup.Row row=null;float currentY=float.NaN;
          foreach(var option in ordered)
          {
           float y=option.transform.position.y;
           if(row==null||Mathf.Abs(currentY-y)>1f)
           {
            row=GridNavigationGroup.Row.CreateBlankRow();group.rows.Insert(insertAt++,row);currentY=y;
           }
           row.elements.Add(new GridNavigationGroup.Element{selectable=option.Slider});
          }
         }
         else for(int i=0;i<active.Count;i+=columns)
         {
          var row=GridNavigationGroup.Row.CreateBlankRow();
          for(int j=i;j<Math.Min(i+columns,active.Count);j++)
           row.elements.Add(new GridNavigationGroup.Element{selectable=active[j].Slider});
          group.rows.Insert(insertAt++,row);
         }
         group.UpdateNavigation();
        }
        #endregion
        /// <summary>
        /// Host side only: requires a running server, the master setting (through the course
        /// snapshot), and compatible().
        /// </summary>
        internal bool HostEnabled=>!Faulted&&NetworkServer.active&&Setting(Registry.Master)&&compatible();
        /// <summary>
        /// Clients follow the host's last snapshot flag instead of their own config.
        /// </summary>
        internal bool Enabled=>!Faulted&&(NetworkServer.active?HostEnabled:remoteEnabled);
        /// <summary>
        /// True on the driving range, or from Countdown up to but not including MatchOver.
        /// </summary>
        internal bool Playing=>DrivingRangeManager.HasInstance||CourseManager.MatchState>=MatchState.Countdown&&CourseManager.MatchState<MatchState.MatchOver;
        #region Networking
        /// <summary>
        /// Byte limit for a payload, checked when packets are built and again in the Mirror reader
        /// and writer.
        /// </summary>
        const int MaxPacket=32768;
        bool remoteEnabled,serverRegistered,clientRegistered;
        /// <summary>
        /// sequence numbers client intents; revision numbers host snapshots; acceptedRevision is
        /// the newest snapshot applied for remoteSession.
        /// </summary>
        long sequence,revision,acceptedRevision;double nextHello;
        /// <summary>
        /// session is a fresh 32-character id per server start; a client that sees a different id
        /// treats the host as new.
        /// </summary>
        string session="",remoteSession="";
        /// <summary>
        /// Per-connection limits: time of the last accepted intent, highest intent sequence seen,
        /// and time of the last hello answered.
        /// </summary>
        readonly Dictionary<int,double> lastRequest=new Dictionary<int,double>();
        readonly Dictionary<int,long> lastSequence=new Dictionary<int,long>();
        readonly Dictionary<int,double> lastHello=new Dictionary<int,double>();
        /// <summary>
        /// Per-item enabled flag and weight from the last snapshot, in registry order; read by the
        /// menu on clients.
        /// </summary>
        internal Tuple<bool,int>[] remoteSettings;
        /// <summary>
        /// Length-prefixed byte array; Read refuses negative lengths, lengths over MaxPacket and
        /// lengths beyond the bytes remaining.
        /// </summary>
        static void Write(NetworkWriter w,byte[] data)
        {if(data==null||data.Length>MaxPacket)throw new InvalidDataException();w.WriteInt(data.Length);w.WriteBytes(data,0,data.Length);}
        static byte[] Read(NetworkReader r)
        {int n=r.ReadInt();if(n<0||n>MaxPacket||n>r.Remaining)throw new InvalidDataException();return r.ReadBytes(n);}
        /// <summary>
        /// Installs custom Mirror writers and readers for both message types, after checking that
        /// their message ids are not already taken by another type.
        /// </summary>
        static void RegisterSerializers()
        {
         CheckMessage<CustomItemsClientMessage>();CheckMessage<CustomItemsServerMessage>();
         Writer<CustomItemsClientMessage>.write=(w,m)=>Write(w,m.Data);
         Reader<CustomItemsClientMessage>.read=r=>new CustomItemsClientMessage{Data=Read(r)};
         Writer<CustomItemsServerMessage>.write=(w,m)=>Write(w,m.Data);
         Reader<CustomItemsServerMessage>.read=r=>new CustomItemsServerMessage{Data=Read(r)};
        }
        /// <summary>
        /// Mirror derives message ids from type names; a different type already registered under
        /// the same id throws instead of sharing the handler.
        /// </summary>
        static void CheckMessage<T>()where T:struct,NetworkMessage
        {ushort id=NetworkMessages.GetId<T>();Type existing;if(NetworkMessages.Lookup.TryGetValue(id,out existing)&&existing!=typeof(T))throw new InvalidOperationException("CustomItems Mirror ID collision");}
        internal void StartServer()
        {
         // A new session and revision 0 make clients discard state from any earlier host run.
         RegisterSerializers();session=Guid.NewGuid().ToString("N");revision=0;
         NetworkServer.RegisterHandler<CustomItemsClientMessage>(ReceiveClient,true);serverRegistered=true;
        }
        internal void StartClient()
        {
         // Clears everything tied to the previous host, so the first snapshot is accepted whatever
         // its revision.
         RegisterSerializers();remoteEnabled=false;acceptedRevision=sequence=0;remoteSession="";nextHello=0;
         NetworkClient.RegisterHandler<CustomItemsServerMessage>(ReceiveServer,true);clientRegistered=true;
        }
        internal void StopNetworking()
        {
         // Stopping networking also releases the course settings snapshot.
         UseNextCourseSettings();
         if(serverRegistered)NetworkServer.UnregisterHandler<CustomItemsClientMessage>();
         if(clientRegistered)NetworkClient.UnregisterHandler<CustomItemsServerMessage>();
         serverRegistered=clientRegistered=remoteEnabled=false;
         lastRequest.Clear();lastSequence.Clear();lastHello.Clear();remoteSession="";
        }
        internal void PeerDisconnected(int id){lastRequest.Remove(id);lastSequence.Remove(id);lastHello.Remove(id);}
        /// <summary>
        /// Every packet starts with version byte 1 followed by the body. The writer leaves the
        /// stream open so its length can be checked after the writer flushes.
        /// </summary>
        static byte[] Packet(Action<BinaryWriter> action)
        {
         using(var s=new MemoryStream())
         {
          using(var w=new BinaryWriter(s,System.Text.Encoding.UTF8,true)){w.Write((byte)1);action(w);}
          if(s.Length>MaxPacket)throw new InvalidDataException();
          return s.ToArray();
         }
        }
        /// <summary>
        /// Sent to authenticated, ready peers other than the host's own connection; without a
        /// registered server handler nothing is sent.
        /// </summary>
        void Broadcast(byte[] bytes){if(!serverRegistered)return;foreach(var c in NetworkServer.connections.Values)if(c.isAuthenticated&&c!=NetworkServer.localConnection&&peerReady(c.connectionId))c.Send(new CustomItemsServerMessage{Data=bytes});}
        /// <summary>
        /// The host activates directly. A client sends, after the version byte, kind 1, the host
        /// session it accepted, the next sequence number, the slot and its aim direction, and only
        /// once a snapshot has turned remoteEnabled on.
        /// </summary>
        void SendUse(int slot)
        {
         if(NetworkServer.active){Activate(GameManager.LocalPlayerInfo,slot,LocalDirection());return;}
         if(!remoteEnabled||!NetworkClient.isConnected||!clientReady())return;
         NetworkClient.Send(new CustomItemsClientMessage{Data=Packet(w=>{w.Write((byte)1);w.Write(remoteSession);w.Write(++sequence);w.Write(slot);Vector(w,LocalDirection());})});
        }
        /// <summary>
        /// Uses the camera's forward when a camera exists, otherwise the local player's forward.
        /// </summary>
        static Vector3 LocalDirection()
        {return GameManager.Camera!=null?GameManager.Camera.transform.forward:GameManager.LocalPlayerInfo.transform.forward;}
        /// <summary>
        /// Kind 0 is a hello, answered with a direct snapshot at most once per second per
        /// connection. Kind 1 is a use intent; it is accepted only while enabled and playing, for
        /// the current session, with no trailing bytes and a squared direction length between 0.5
        /// and 1.5. The sequence must rise, and 0.07 s must pass since the last accepted request.
        /// The acting player comes from the connection's identity, not the packet. End-of-stream
        /// and argument errors are logged and the packet is ignored.
        /// </summary>
        void ReceiveClient(NetworkConnectionToClient c,CustomItemsClientMessage m)
        {
         if(Faulted||!peerReady(c.connectionId))return;
         try{using(var s=new MemoryStream(m.Data))using(var r=new BinaryReader(s)){
          if(r.ReadByte()!=1)return;byte kind=r.ReadByte();
          if(kind==0)
          {
           double previousHello;if(!lastHello.TryGetValue(c.connectionId,out previousHello)||NetworkTime.time-previousHello>1){lastHello[c.connectionId]=NetworkTime.time;SendState(c);}
           return;
          }
          if(kind!=1||!HostEnabled||!Playing||r.ReadString()!=session)return;
          long sent=r.ReadInt64();int slot=r.ReadInt32();var direction=Vector(r);
          if(s.Position!=s.Length||!Valid(direction)||direction.sqrMagnitude<.5f||direction.sqrMagnitude>1.5f)return;
          // The sequence is recorded before the rate check, so a throttled intent still advances
          // it.
          long last;if(lastSequence.TryGetValue(c.connectionId,out last)&&sent<=last)return;lastSequence[c.connectionId]=sent;
          double previousRequest;if(lastRequest.TryGetValue(c.connectionId,out previousRequest)&&NetworkTime.time-previousRequest<.07)return;lastRequest[c.connectionId]=NetworkTime.time;
          var player=c.identity?.GetComponent<PlayerInfo>();
          if(player==null)return;
          Activate(player,slot,direction.normalized);
         }}catch(Exception ex) when(ex is IOException||ex is ArgumentException){log("Rejected custom intent: "+ex.GetType().Name);}
        }
        /// <summary>
        /// Host gate for every use. The slot must be the one equipped: the local index for the
        /// host's player, the networked index for others. The item must be an enabled custom one
        /// with uses left, and an occupied-ball carrier may act only on that slot. The blower only
        /// refreshes its window, a refused dome keeps the item, and the capture ball is consumed
        /// later when it resolves; the other paths consume now.
        /// </summary>
        void Activate(PlayerInfo p,int slot,Vector3 direction)
        {
         if(!HostEnabled||!Playing||!Eligible(p)||IsCaptured(p.netId)||slot<0||slot>=p.Inventory.slots.Count)return;
         int equippedIndex=p.isLocalPlayer?p.Inventory.EquippedItemIndex:p.NetworkedEquippedItemIndex;
         if(equippedIndex!=slot)return;
         var s=p.Inventory.slots[slot];var d=Registry.Get(s.itemType);if(d==null||!Setting(d.Enabled)||s.remainingUses<=0)return;
         int carried;if(CarrierSlot(p.netId,out carried)&&carried!=slot)return;
         if(d.Id=="leaf_blower"){StartBlower(p,slot,direction);return;}
         if(d.Id=="green_protector"){if(!StartGreen(p))return;}
         else if(d.Id=="gravity_swapper")StartGravity();
         else if(d.Id=="capture_ball"){if(!ThrowCapture(p,slot,direction))return;SendState();return;}
         Consume(p.Inventory,slot);log($"Activated {d.Id} owner={p.netId}");SendState();
        }
        /// <summary>
        /// Snapshot layout after the version byte: kind 0, session, next revision, HostEnabled,
        /// then each item's enabled flag and weight in registry order, then green, gravity, capture
        /// and blower sections. Clients read one pair per local registry item, so both sides need
        /// the same item list.
        /// </summary>
        void SendState(NetworkConnectionToClient only=null)
        {
         var bytes=Packet(w=>{
          w.Write((byte)0);w.Write(session);w.Write(++revision);w.Write(HostEnabled);
          foreach(var d in Registry.Items){w.Write(Setting(d.Enabled));w.Write(Setting(d.Weight));}
          WriteGreen(w);WriteGravity(w);WriteCapture(w);WriteBlower(w);
         });
         if(only!=null)only.Send(new CustomItemsServerMessage{Data=bytes});else Broadcast(bytes);
        }
        /// <summary>
        /// The host ignores its own messages. Kind 0 accepts a 32-character session, drops stale
        /// revisions within it, and cleans up when the session changes or the host turns off. Kind
        /// 1 applies a blower push to the local player, up to magnitude 10 and only when not
        /// captured. Kind 2 hides or shows a capture victim.
        /// </summary>
        void ReceiveServer(CustomItemsServerMessage m)
        {
         if(Faulted||NetworkServer.active)return;
         try{using(var s=new MemoryStream(m.Data))using(var r=new BinaryReader(s)){
          if(r.ReadByte()!=1)return;byte kind=r.ReadByte();
          if(kind==0)
           {
            string id=r.ReadString();long sent=r.ReadInt64();if(id.Length!=32||(id==remoteSession&&sent<=acceptedRevision))return;
            if(id!=remoteSession){Cleanup("host session changed");acceptedRevision=0;remoteSession=id;}
            acceptedRevision=sent;
            bool on=r.ReadBoolean();if(!on&&remoteEnabled)Cleanup("host disabled");remoteEnabled=on;
            remoteSettings=new Tuple<bool,int>[Registry.Items.Length];
            for(int i=0;i<remoteSettings.Length;i++)remoteSettings[i]=Tuple.Create(r.ReadBoolean(),r.ReadInt32());
            ReadGreen(r);ReadGravity(r);ReadCapture(r);ReadBlower(r);
           }
          else if(kind==1){
           uint target=r.ReadUInt32();var force=Vector(r);var player=Player(target);
           if(player!=null&&player.isLocalPlayer&&Valid(force)&&force.magnitude<=10&&!IsCaptured(target))player.AsEntity.Rigidbody.AddForce(force,ForceMode.VelocityChange);
          }
          else if(kind==2){
           uint target=r.ReadUInt32();var position=Vector(r);bool visible=r.ReadBoolean();
           ApplyCapturePlayer(target,position,visible);
          }
         }}catch(Exception ex) when(ex is IOException||ex is ArgumentException){log("Rejected custom snapshot: "+ex.GetType().Name);}
        }
        /// <summary>
        /// Clients send a hello every 2 s while connected and ready; each one asks the host for a
        /// fresh snapshot.
        /// </summary>
        void PollHost()
        {
         if(!NetworkServer.active&&clientRegistered&&NetworkClient.isConnected&&clientReady()&&NetworkTime.time>=nextHello)
         {
          nextHello=NetworkTime.time+2;
          NetworkClient.Send(new CustomItemsClientMessage{Data=Packet(w=>{w.Write((byte)0);})});
         }
        }
        static void Vector(BinaryWriter w,Vector3 v){w.Write(v.x);w.Write(v.y);w.Write(v.z);}
        static Vector3 Vector(BinaryReader r){var v=new Vector3(r.ReadSingle(),r.ReadSingle(),r.ReadSingle());if(!Valid(v))throw new InvalidDataException("Invalid vector");return v;}
        /// <summary>
        /// Rejects NaN and infinity and any vector of length 100000 or more (squared length 1e10).
        /// </summary>
        static bool Valid(Vector3 v){return!float.IsNaN(v.x)&&!float.IsNaN(v.y)&&!float.IsNaN(v.z)&&!float.IsInfinity(v.x)&&!float.IsInfinity(v.y)&&!float.IsInfinity(v.z)&&v.sqrMagnitude<1e10f;}
        /// <summary>
        /// Counts default to at most 64; gravity passes 32.
        /// </summary>
        static int Count(BinaryReader r,int maximum=64){int n=r.ReadInt32();if(n<0||n>maximum)throw new InvalidDataException("Invalid count");return n;}
        #endregion
        #region Diagnostics
        /// <summary>
        /// Only one diagnostic check waits at a time; diagnosticUndo restores anything the test
        /// changed.
        /// </summary>
        double diagnosticAt;Action diagnosticCheck,diagnosticUndo;
        /// <summary>
        /// Runs the pending check once its time arrives, clears it first so it cannot repeat, logs
        /// a failure, and always runs the undo.
        /// </summary>
        void TickDiagnostics()
        {
         if(diagnosticCheck==null||NetworkTime.time<diagnosticAt)return;
         var check=diagnosticCheck;diagnosticCheck=null;
         try{check();}catch(Exception ex){log("DIAGNOSTIC FAILED: "+ex.Message);}
         finally{diagnosticUndo?.Invoke();diagnosticUndo=null;}
        }
        internal void Inspect()
        {
         log($"Enabled={Enabled} scene={scene} held={held.Count} captures={captures.Count} hidden={hiddenPlayers.Count} green={greenId} collider={greenColliders!=null}");
         foreach(var p in Players())
         {
          log($"Player id={p.netId} position={p.transform.position} eligible={Eligible(p)} equipped={p.Inventory.GetEffectivelyEquippedItem()} handActive={p.RightHandEquipmentSwitcher.gameObject.activeInHierarchy} handScale={p.RightHandEquipmentSwitcher.transform.lossyScale}");
         }
         foreach(var pair in held)if(pair.Value!=null)
         {
          var r=pair.Value.GetComponentInChildren<Renderer>();
          log($"Held id={pair.Key} active={pair.Value.activeInHierarchy} scale={pair.Value.transform.lossyScale} bounds={r.bounds} shader={r.sharedMaterial.shader.name} visible={r.isVisible}");
         }
         log(Gravity.Inspect());
        }
        /// <summary>
        /// Host-side diagnostics chosen by name. A failed precondition or check throws
        /// InvalidOperationException, and an unknown name throws ArgumentException. Some actions
        /// check at once; others set up a scene and leave a timed check for TickDiagnostics.
        /// </summary>
        internal void Test(string action,PlayerInfo dummy)
        {
         var host=GameManager.LocalPlayerInfo;
         if(action=="pool")
         {
          var spawner=UnityEngine.Object.FindObjectsByType<ItemSpawner>(FindObjectsInactive.Exclude,FindObjectsSortMode.None).FirstOrDefault();
          if(spawner==null)throw new InvalidOperationException("No item dispenser");
          var settings=(ItemSpawnerSettings)AccessTools.Field(typeof(ItemSpawner),"settings").GetValue(spawner);
          var counts=Registry.Items.ToDictionary(x=>x.Id,x=>0);
          // 1000 draws through the first active dispenser's settings. When on, every enabled
          // custom item with positive weight must appear at least once; when off, none may appear.
          for(int i=0;i<1000;i++)
          {
           var item=settings.GetRandomItemFor(host);var d=Registry.Get(item);
           if(d!=null)counts[d.Id]++;
          }
          if(HostEnabled&&Registry.Items.Any(d=>d.Enabled.Value&&d.Weight.Value>0&&counts[d.Id]==0))
           throw new InvalidOperationException("Item not drawn");
          if(!HostEnabled&&counts.Values.Any(x=>x!=0))throw new InvalidOperationException("Custom item drawn while OFF");
          log("Native pool draws "+string.Join(", ",counts.Select(x=>x.Key+"="+x.Value)));
          Inspect();return;
         }
         if(action=="pickup")
         {
          // Prove the native dispenser object/interface/pickup path, not manual grants.
          if(diagnosticCheck!=null)throw new InvalidOperationException("Diagnostic running");
          int slot;
          if(!HostEnabled||!host.Inventory.HasSpaceForItem(out slot))throw new InvalidOperationException("Enable items and empty inventory first");
          var spawner=UnityEngine.Object.FindObjectsByType<ItemSpawner>(FindObjectsInactive.Exclude,FindObjectsSortMode.None)
           .OrderBy(x=>(x.transform.position-host.transform.position).sqrMagnitude).FirstOrDefault();
          if(spawner==null)throw new InvalidOperationException("No native dispenser");
          var weights=Registry.Items.Select(x=>x.Weight.Value).ToArray();
          // The undo restores the original weights whether the check passes, fails or is cleared
          // by Cleanup.
          diagnosticUndo=()=>{for(int i=0;i<weights.Length;i++)Registry.Items[i].Weight.Value=weights[i];};
          foreach(var x in Registry.Items)x.Weight.Value=1000;
          host.Movement.Teleport(spawner.transform.position+Vector3.up*.2f,host.transform.rotation,true);
          // After 6 s the inventory must hold a custom item picked up through the native
          // dispenser.
          diagnosticAt=NetworkTime.time+6;
          diagnosticCheck=delegate
          {
           var got=host.Inventory.slots.FirstOrDefault(x=>Registry.Get(x.itemType)!=null);
           if(Registry.Get(got.itemType)==null)throw new InvalidOperationException("No custom pickup received (native draw can miss; retry)");
           log($"DIAGNOSTIC PASS actual native dispenser pickup {Registry.Get(got.itemType).Id} uses={got.remainingUses}");
          };
          Inspect();return;
         }
         if(action=="green_ball")
         {
          if(greenColliders==null)throw new InvalidOperationException("Wait for barrier activation");
          var ball=host.AsGolfer.OwnBall;if(ball==null)throw new InvalidOperationException("Spawn native ball first");
          ball.AsEntity.InformWillTeleport();
          // Places the ball 3 beyond the dome edge and 2 up, moving toward the centre at 15, to
          // exercise GreenObjectCollision.
          ball.Rigidbody.position=greenCenter+Vector3.right*(greenSize+3)+Vector3.up*2;
          ball.transform.position=ball.Rigidbody.position;ball.Rigidbody.linearVelocity=Vector3.left*15;
          ball.AsEntity.InformTeleported();
          log($"Barrier approach native ball velocity={ball.Rigidbody.linearVelocity}");
          Inspect();return;
         }
         if(action=="green_roof_ball")
         {
          if(greenColliders==null||diagnosticCheck!=null)throw new InvalidOperationException("Wait for dome/no pending test");
          var ball=host.AsGolfer.OwnBall??host.AsGolfer.ServerSpawnBall(host.transform.position,Quaternion.identity);
          host.AsGolfer.NetworkownBall=ball;
          ball.AsEntity.InformWillTeleport();
          // Drops the ball from 2 above the dome's roof at 8 downward; after 0.5 s it must be
          // moving up.
          ball.Rigidbody.position=greenCenter+Vector3.up*(Assets.ItemAssets.DomeHeight(greenSize)+2);
          ball.transform.position=ball.Rigidbody.position;
          ball.Rigidbody.linearVelocity=Vector3.down*8;ball.Rigidbody.WakeUp();
          ball.AsEntity.InformTeleported();
          diagnosticAt=NetworkTime.time+.5;
          diagnosticCheck=delegate{
           if(ball==null||ball.Rigidbody.linearVelocity.y<=0)
            throw new InvalidOperationException("Native ball did not bounce from dome roof");
           log($"DIAGNOSTIC PASS native ball roof bounce velocity={ball.Rigidbody.linearVelocity}");
          };
          Inspect();return;
         }
         if(action=="green_player")
         {
          if(greenColliders==null)throw new InvalidOperationException("Wait for barrier activation");
          host.Movement.Teleport(greenCenter+Vector3.right*(greenSize+2)+Vector3.up,host.transform.rotation,true);
          host.AsEntity.Rigidbody.linearVelocity=Vector3.left*10;
          Inspect();return;
         }
         if(action=="capture_setup")
         {
          if(dummy==null)throw new InvalidOperationException("Spawn training golfer first");
          host.Inventory.TryDeselectItem(false,true);
          var body=dummy.AsEntity.Rigidbody;
          body.position=host.transform.position+host.transform.forward*4;
          dummy.transform.position=body.position;body.linearVelocity=Vector3.zero;
          Force("capture_ball");
          // Aims from the ball's launch height, 1.2 above the host, at 1 above the dummy placed 4
          // ahead.
          Activate(host,host.Inventory.EquippedItemIndex,
           (dummy.transform.position+Vector3.up-host.transform.position-Vector3.up*1.2f).normalized);
          Inspect();return;
         }
         if(action=="blower_player"||action=="blower_player_far"||action=="blower_ball")
         {
          Rigidbody body;
          if(diagnosticCheck!=null)throw new InvalidOperationException("Diagnostic still running");
          if(action!="blower_ball")
          {
           if(dummy==null)throw new InvalidOperationException("Spawn training golfer first");
           body=dummy.AsEntity.Rigidbody;
          }
          else
          {
           var native=host.AsGolfer.OwnBall??host.AsGolfer.ServerSpawnBall(host.transform.position,Quaternion.identity);
           host.AsGolfer.NetworkownBall=native;body=native.Rigidbody;
          }
          var direction=host.transform.forward;
          // The target sits 3 ahead, or 8 for the far case, and 0.6 up. After 0.3 s it must have
          // moved at least 0.01 or be moving at least 0.1 along the blow direction.
          body.position=host.transform.position+direction*(action=="blower_player_far"?8f:3f)+Vector3.up*.6f;
          body.transform.position=body.position;
          body.linearVelocity=Vector3.zero;body.WakeUp();Physics.SyncTransforms();
          Force("leaf_blower");
          StartBlower(host,host.Inventory.EquippedItemIndex,direction);
          var start=body.position;
          diagnosticAt=NetworkTime.time+.3;
          diagnosticCheck=delegate{
           float travel=Vector3.Dot(body.position-start,direction);
           float speed=Vector3.Dot(body.linearVelocity,direction);
           if(travel<.01f&&speed<.1f)
            throw new InvalidOperationException(action+" no forward response: "+travel+" / "+speed+" kinematic="+body.isKinematic);
           log($"DIAGNOSTIC PASS {action} travel={travel} velocity={speed}");
          };
          Inspect();return;
         }
         if(action=="green_geometry")
         {
          if(greenColliders==null)throw new InvalidOperationException("Wait for field");
          if(greenColliders.GetComponent<MeshCollider>()==null)
           throw new InvalidOperationException("Missing dome collider");
          var side=Vector3.right;
          var sideTest=greenCenter+Vector3.up*2;
          RaycastHit outside;
          // Sweeps toward the dome wall from 2 outside and 2 inside, then at the roof from above
          // and below; each must hit the dome's collider.
          if(!Physics.SphereCast(sideTest+side*(greenSize+2),.2f,-side,out outside,4,~0,
            QueryTriggerInteraction.Ignore)||!outside.collider.transform.IsChildOf(greenColliders.transform))
           throw new InvalidOperationException("Outside approach missed field");
          RaycastHit inside;
          if(!Physics.SphereCast(sideTest+side*(greenSize-2),.2f,side,out inside,4,~0,
            QueryTriggerInteraction.Ignore)||!inside.collider.transform.IsChildOf(greenColliders.transform))
           throw new InvalidOperationException("Inside approach missed field");
          float roofHeight=Assets.ItemAssets.DomeHeight(greenSize);
          var roofCenter=greenCenter+Vector3.up*roofHeight;
          RaycastHit roof;
          if(!Physics.SphereCast(roofCenter+Vector3.up*2,.2f,Vector3.down,out roof,4,~0,
            QueryTriggerInteraction.Ignore)||roof.collider.gameObject!=greenColliders)
           throw new InvalidOperationException("Outside roof missed dome");
          RaycastHit underside;
          if(!Physics.SphereCast(roofCenter-Vector3.up*2,.2f,Vector3.up,out underside,4,~0,
            QueryTriggerInteraction.Ignore)||underside.collider.gameObject!=greenColliders)
           throw new InvalidOperationException("Inside roof missed dome");
          string activeId=greenId;
          // A second StartGreen must be refused and must leave the active id unchanged.
          if(StartGreen()||greenId!=activeId)throw new InvalidOperationException("Stacking accepted");
          log($"DIAGNOSTIC PASS two-way dome side/roof sweeps and stacking rejection; layer={outside.collider.gameObject.layer}");
          Inspect();return;
         }
         if(action=="gravity_consumers")
         {
          if(!Gravity.TotalOverride)throw new InvalidOperationException("Wait for active TOTAL override");
          var ball=host.AsGolfer.OwnBall;if(ball==null)throw new InvalidOperationException("Spawn native ball first");
          // Compares one native gravity step for the ball and for the player with values from
          // Physics.gravity; the ball's velocity is restored in finally.
          var body=ball.Rigidbody;var old=body.linearVelocity;
          try{
           body.linearVelocity=Vector3.zero;
           AccessTools.DeclaredMethod(typeof(GolfBall),"ApplyGravity").Invoke(ball,null);
           float ballDelta=body.linearVelocity.magnitude;
           float ballExpected=Physics.gravity.magnitude*Time.fixedDeltaTime;
           if(Mathf.Abs(ballDelta-ballExpected)>.001f)
            throw new InvalidOperationException("Native ball delta mismatch "+ballDelta+" != "+ballExpected);
           float playerDelta=(float)AccessTools.DeclaredMethod(typeof(PlayerMovement),"GetBaseGravitySpeedDelta").Invoke(host.Movement,null);
           float directionalMultiplier=(float)AccessTools.Field(typeof(PlayerMovement),"gravityFactor").GetValue(host.Movement);
           float expectedPlayer=Physics.gravity.y*GameManager.PlayerMovementSettings.BaseGravityFactor*
            directionalMultiplier*Time.fixedDeltaTime;
           if(Mathf.Abs(playerDelta-expectedPlayer)>.001f)
            throw new InvalidOperationException("Native player delta mismatch");
           log($"DIAGNOSTIC PASS native gravity consumers ball={ballDelta} player={playerDelta} TOTAL={Gravity.Effective}");
          }finally{body.linearVelocity=old;}
          Inspect();return;
         }
         if(action=="capture_timeout")
         {Capture c;if(!captures.TryGetValue(host.netId,out c)||c.Victim==0)throw new InvalidOperationException("No occupied Capture Ball");c.Until=NetworkTime.time;Inspect();return;}
         if(action=="capture_controls")
         {
          Capture c;if(!captures.TryGetValue(host.netId,out c)||c.Victim==0)throw new InvalidOperationException("No occupied Capture Ball");
          var victim=Player(c.Victim);if(victim==null)throw new InvalidOperationException("Victim disconnected");
          if(victim.Movement.IsVisible||!victim.AsEntity.Rigidbody.isKinematic||victim.AsGolfer.CanMove()||
           victim.AsGolfer.TryStartChargingSwing()||victim.Movement.TryTriggerJump()||victim.Movement.TryDive()||
           victim.Inventory.TrySelectItemSlot(0)||(bool)AccessTools.DeclaredMethod(typeof(PlayerGolfer),"CanAimSwing").Invoke(victim.AsGolfer,null))
           throw new InvalidOperationException("Captured controls not suspended");
          log("DIAGNOSTIC PASS capture native visibility/kinematic/move/aim/swing/jump/dive/inventory guards");
          Inspect();return;
         }
         if(action=="capture_kill")
         {
          Capture c;if(!captures.TryGetValue(host.netId,out c)||c.Victim==0)throw new InvalidOperationException("No occupied Capture Ball");
          Bounds b=new Bounds();if(!BoundsManager.TryGetLevelBounds(ref b))throw new InvalidOperationException("No bounds");
          // Moving the held ball 100 past the level bounds and flying makes the next TickCapture
          // take the out-of-bounds kill path.
          c.Flying=true;c.Position=b.max+Vector3.right*100;Inspect();return;
         }
         if(action=="verify_clean")
         {
          // After cleanup no captures, hidden players, dome objects, gravity events, blowers or
          // held visuals may remain, and no collider named after the dome may exist in the scene.
          if(captures.Count!=0||hiddenPlayers.Count!=0||greenColliders!=null||
           greenVisual!=null||gravityEvents.Count!=0||blowers.Count!=0||held.Count!=0||
           UnityEngine.Object.FindObjectsByType<Collider>(FindObjectsInactive.Exclude,FindObjectsSortMode.None)
            .Any(c=>c.name=="CustomItems.GreenProtector.Colliders"||
             (c.transform.parent!=null&&c.transform.parent.name=="CustomItems.GreenProtector.Colliders")))
           throw new InvalidOperationException("Custom item state leaked");
          log("Verified all custom effects/objects/captured states cleared");
          Inspect();return;
         }
         throw new ArgumentException("Unknown custom diagnostic");
        }
        #endregion
    }
}
