/*
 * Applies a configurable batch of changes to one owner's player data when its PlayMaker state is
 * entered or exited: flagship health, fuel and other resources, crew health, crew max health, crew
 * headcount, credits and reputation points. UpdateData looks up the owner's data through
 * PerFrameCache and shows the reason text once. It then calls one static helper for each field
 * whose Operation is not None, passing the same reason along. Each helper maps the shared
 * Operation enum onto its own stat. Crew count changes end in UpdateCrewCount, which spawns crew
 * from a prefab pool or destroys existing crew. The helpers are public static methods that take
 * all inputs as arguments, so they can run without an action instance.
 */
using System.Collections.Generic;
using HutongGames.PlayMaker;
using SOLRETOR.UI;
using TooltipAttribute=HutongGames.PlayMaker.TooltipAttribute;
using System;
using UnityEngine;


namespace SOLRETOR.PlaymakerAction
{

[ActionCategory("POI")]
[Tooltip("Use this to add or take away resources and stats")]
public class UpdatePlayerData:FsmStateAction
{
    /// <summary>
    /// Cast to Ownership.Owner in UpdateData to pick which player's data is changed; defaults to
    /// Me.
    /// </summary>
    [Tooltip("On which dataset it operates on")]
    [ObjectType(typeof(Ownership.Owner))]
    public FsmEnum ownership = new FsmEnum {Value = Ownership.Owner.Me};
    
    /// <summary>
    /// Applied to playerData.Flagship only; when the owner has no flagship, health is left alone.
    /// </summary>
    [Tooltip("Updates health of the 1st ship found")] 
    public Operation healthOp;
    public FsmInt healthValue;

    /// <summary>
    /// Passed to Ship.Heal for healing health operations; replaced by StationRepairOrder when
    /// AddValue is given a negative value.
    /// </summary>
    [ObjectType(typeof(DamageToken.RepairOrder))]
    public FsmEnum repairOrder;

    public Operation fuelOp;
    public FsmInt fuelValue;

    [Tooltip("Positive numbers heal, negative numbers do damage")]
    public FsmInt crewHealthValue;

    /// <summary>
    /// When None, UpdateData passes 1000 as the crew limit; zero or a negative value makes both
    /// crew health helpers return without any change.
    /// </summary>
    [Tooltip("If None then all crew will be affected by crewHealthValue or crewMaxHealthValue. If set then crew health or maxHealth will be distributd among this crew amount")]
    public FsmInt divideBetweenHowManyCrew = new FsmInt { UseVariable = true };
    
    /// <summary>
    /// With true, damage from crewHealthValue stops at 1 health per crewmember instead of 0.
    /// </summary>
    public FsmBool crewHealthNoKill;

    /// <summary>
    /// Spread over crew max health one point at a time; 0 skips it.
    /// </summary>
    public FsmInt crewMaxHealthValue;

    public Operation crewOp;
    public FsmInt crewValue;

    /// <summary>
    /// When true, each crewmember removed by a negative crew count change is also reported to its
    /// owner's data with status Left before being destroyed.
    /// </summary>
    public FsmBool crewDidntDie;

    /// <summary>
    /// Prefabs that UpdateCrewCount picks from at random, one pick per crewmember added; only read
    /// when the crew count grows.
    /// </summary>
    [HutongGames.PlayMaker.ArrayEditor(VariableType.GameObject, "", 0, 0, 65536)]
    public FsmArray crewmemberPool;

    /// <summary>
    /// Area on the receiving ship where a new crewmember is placed, passed to BuyableAssignToShip
    /// together with crewMoveToArea.
    /// </summary>
    [ObjectType(typeof(Ship.TaskArea))]
    public FsmEnum crewSpawnArea;
    [ObjectType(typeof(Ship.TaskArea))]
    public FsmEnum crewMoveToArea;

    [Tooltip("If set then instead of taking crew name from pool, it's taken from here")]
    public FsmString crewDisplayNameOverride;

    [LocalizedAttribute]
    [Tooltip("If set then instead of taking crew description from pool, it's taken from here")]
    public FsmString crewDescriptionOverride;

    [LocalizedAttribute]
    [Tooltip("Log line written for each crewmember who dies DUE TO negative crewOp. If None then default crew dieMessage is shown. If empty no message is shown. {0} is replaced with crew name")]
    public FsmString crewDeathMessage = new FsmString {UseVariable = true};

    /// <summary>
    /// Sentinel that UpdateCrewCount compares against to use each dying crewmember's own
    /// dieMessage; UpdateData passes it when crewDeathMessage is None.
    /// </summary>
    public const string DefaultDieMessageMarker = "<default>";

    public Operation organicsOp;

    public FsmInt organicsValue;

    public Operation explosivesOp;
    public FsmInt explosivesValue;

    public Operation exoticsOp;

    public FsmInt exoticsValue;

    public Operation syntheticsOp;
    public FsmInt syntheticsValue;

    public Operation metalsOp;

    public FsmInt metalsValue;
    
    public Operation creditsOp;
    public FsmInt creditsValue;
    
    public Operation repPointsOp;
    public FsmInt repPointsValue;
    
    /// <summary>
    /// Shown as rising text and as a log line, passed to every resource call, and stored as the
    /// change reason by the credits, reputation and crew helpers; empty counts as no reason.
    /// </summary>
    [LocalizedAttribute]
    public FsmString reasonToDisplay = new FsmString { UseVariable = true, Value = null };

    /// <summary>
    /// Choose whether UpdateData runs in OnEnter, OnExit or both; with both set, the changes are
    /// applied twice.
    /// </summary>
    public bool onEnter;
    public bool onExit;

    /// <summary>
    /// Shared by every stat; each helper decides which cases it supports. The Individually variants
    /// differ from the plain percentage ones only inside PlayerResource; health, crew, credits and
    /// reputation treat them the same way.
    /// </summary>
    public enum Operation
    {
        None,
        SetToMax,
        SetToZero,
        SetToValue,
        AddValue,
        IncrementByOne,
        SubValue,
        SubValueButNo0,
        SetToPercentage,
        SetToPercentageFromMax,
        SetToPercentageIndividually,
        SetToPercentageFromMaxIndividually
    };

    public override void OnEnter()
    {
        if (onEnter)
            UpdateData();
    }

    public override void OnExit()
    {
        if (onExit)
            UpdateData();
    }

    private void UpdateData()
    {
        var owner = (Ownership.Owner)ownership.Value;
        var playerData = PerFrameCache.FindPlayerData(owner);
        // Without data for the owner no change is applied, but the action still finishes.
        if (playerData == null)
        {
            Finish();
            return;
        }

        if (healthOp != Operation.None)
        {
            var flagship = playerData.Flagship;
            // UpdateHealth reads the flagship again itself and uses it without a null check, so
            // this check guards that call.
            if (flagship != null)
            {
                UpdateHealth(playerData, healthOp, healthValue.Value, (DamageToken.RepairOrder)repairOrder.Value);
            }
        }

        // Empty reason becomes null so the helpers see a single form of no reason.
        string reason = string.IsNullOrEmpty(reasonToDisplay.Value) ? null : reasonToDisplay.Value;
        if (!string.IsNullOrEmpty(reason))
        
        {
            var playerFleet = PlayerFleet.Instance;
            // Rising text spawns at the fleet's dedicated spawn point when one is set, else at the
            // fleet object itself.
            var textGo = playerFleet.risingTextSpawnPos != null ? playerFleet.risingTextSpawnPos : playerFleet.gameObject;

            RisingText.FireAndForget(textGo, reason, Color.white, RisingText.Space.World);
            // Only the log line gets an upper-cased first letter; for example "found scrap" is
            // logged as "Found scrap".
            StarmapLogPanelUI.AddLine(StarmapLogPanelUI.MsgType.Normal, char.ToUpper(reason[0]) + reason.Substring(1));
        }

        if (fuelOp != Operation.None)
            UpdateResource(playerData.Fuel, fuelOp, fuelValue.Value, reason);


        if (crewHealthValue.Value != 0)
        {
            // A limit of 1000 takes in all eligible crew when there are no more than 1000 of them.
            int howMany = divideBetweenHowManyCrew.IsNone ? 1000 : divideBetweenHowManyCrew.Value;
            UpdateCrewHealth(playerData, crewHealthValue.Value, howMany, crewHealthNoKill.Value);
        }

        if (crewMaxHealthValue.Value != 0)
        {
            int howMany = divideBetweenHowManyCrew.IsNone ? 1000 : divideBetweenHowManyCrew.Value;
            UpdateCrewMaxHealth(playerData, crewMaxHealthValue.Value, howMany);
        }

        if (crewOp != Operation.None)
        {
            var spawnArea = (Ship.TaskArea) crewSpawnArea.Value;
            var moveToArea = (Ship.TaskArea) crewMoveToArea.Value;
            
            // None maps to the marker so UpdateCrewCount uses each crewmember's dieMessage; an
            // empty non-None value suppresses the log line.
            var dieMessage = crewDeathMessage.IsNone ? DefaultDieMessageMarker : crewDeathMessage.Value;
            UpdateCrew(playerData, crewOp, crewValue.Value, crewDidntDie.Value, crewmemberPool, reason, spawnArea, moveToArea, crewDisplayNameOverride.Value, crewDescriptionOverride.Value, dieMessage);
        }


        if (organicsOp != Operation.None)
        {
            UpdateResource(playerData.Organics, organicsOp, organicsValue.Value, reason);
        }

        if (explosivesOp != Operation.None)
            UpdateResource(playerData.Explosives, explosivesOp, explosivesValue.Value, reason);

        if (exoticsOp != Operation.None)
        {
            UpdateResource(playerData.Exotics, exoticsOp, exoticsValue.Value, reason);
        }

        if (syntheticsOp != Operation.None)
        {
            UpdateResource(playerData.Synthetics, syntheticsOp, syntheticsValue.Value, reason);
        }
        
        if (metalsOp != Operation.None)
        {
            UpdateResource(playerData.Metals, metalsOp, metalsValue.Value, reason);
        }
        
        if (creditsOp != Operation.None)
        {
            UpdateCredits(playerData, creditsOp, creditsValue.Value, reason);
        }

        if (repPointsOp != Operation.None)
        {
            UpdateRepPoints(playerData, repPointsOp, repPointsValue.Value, reason);
        }

        // Every path ends the action in the same frame; it never waits across frames.
        Finish();
    }

    /// <summary>
    /// Adds crew while delta is positive and removes crew while it is negative; for a given call
    /// only one of the two loops does any work. Example: delta 3 with two ships spawns on ships[0],
    /// ships[1], ships[0].
    /// </summary>
    private static void UpdateCrewCount(int delta, bool crewDidntDie, FsmArray crewmemberPool, List<Ship> ships,
        Ship.TaskArea spawnArea, Ship.TaskArea moveToArea, string displayNameOverride, string descriptionOverride, string crewDeathMessage)
    {
        int spawnShipIdx = 0;
        
        for (; delta > 0; delta--)
        {
            // With an empty pool, each remaining addition is skipped with its own error.
            if (crewmemberPool.Length <= 0)
            {
                Debug.LogError("Crewmember pool is empty, but crew op requires at least one pool item. Ignoring op");
                continue;
            }

            int crewToTake = SolretorRandom.Range(0, crewmemberPool.Length);
            var go = GameObjectPool.TakeRandomPrefab(crewmemberPool.Get(crewToTake) as GameObject);
            // A null prefab skips this addition, so fewer crew than requested may be added.
            if (go == null)
            {
                continue;
            }
            
            var crew = UnityEngine.Object.Instantiate(go).GetComponent<Crewmember>();

            // Overrides also set the dontRandomize flags so the assigned text is kept.
            if (!string.IsNullOrEmpty(displayNameOverride))
            {
                crew.dontRandomizeDisplayName = true;
                crew.displayName = displayNameOverride;
            }
            if (!string.IsNullOrEmpty(descriptionOverride))
            {
                crew.dontRandomizeDescription = true;
                crew.description = descriptionOverride;
            }
            
            // With no ships the crewmember is instantiated but not assigned to any ship.
            if (ships != null && ships.Count > 0)
            {
                crew.BuyableAssignToShip(ships[spawnShipIdx % ships.Count], spawnArea, moveToArea);
                spawnShipIdx++;
            }
        }

        // Collected once before removal. Unity's Destroy only takes effect at the end of the
        // frame, so destroyed crew stay in this array; chosenCrew keeps them from being picked
        // twice.
        var allCrew = GameObject.FindGameObjectsWithTag("Crewmember");
        var chosenCrew = new HashSet<Crewmember>();
        for (; delta < 0; delta++)
        {
            // Reshuffled on every pass so the first match is a random eligible crewmember.
            SolretorUtil.Shuffle(allCrew);
            Crewmember crewToDie = null;
            foreach (var potentialCrewToDie in allCrew)
            {
                var c = potentialCrewToDie.GetComponent<Crewmember>();
                // Only Regular crew owned by Me qualify, whichever player's data started the call.
                if (CrewIsDeletable(c) && c.Ownership.GetOwner() == Ownership.Owner.Me && !chosenCrew.Contains(c))
                {
                    crewToDie = c;
                    break;
                }
            }
            
            // When no candidate remains, each remaining removal is skipped with its own error.
            if (crewToDie == null)
            {
                Debug.LogError("Bug. Requested to destroy more crewmembers than available. Ignoring op");
                continue;
            }
            
            chosenCrew.Add(crewToDie);
            // The marker selects the crewmember's own dieMessage; any other string is used as
            // given, and empty writes no log line.
            var message = crewDeathMessage == DefaultDieMessageMarker ? crewToDie.dieMessage : crewDeathMessage;
            if (!string.IsNullOrEmpty(message))
                crewToDie.WriteDeathMessageToLog(message);
            
            if (crewDidntDie)
            {
                // The removal is reported, as status Left, to the data of the crewmember's owner.
                PlayerData pd = PerFrameCache.FindPlayerData(crewToDie.Ownership.GetOwner());
                
                if (pd != null)
                {
                    pd.ReportCrewDead(crewToDie.SavegameInstanceId, CrewmemberRecord.Status.Left, message);
                }
            }
            
            UnityEngine.Object.Destroy(crewToDie.gameObject);
        }
    }
    
    /// <summary>
    /// Only Regular crewmembers can be removed by a negative crew change.
    /// </summary>
    public static bool CrewIsDeletable(Crewmember c)
    {
        return c.type == Crewmember.Type.Regular;
    }

    /// <summary>
    /// Applies healthOp to the flagship through Heal and TakeDamage, so every change goes through
    /// the ship's own repair and damage handling. Percentage cases convert to an absolute target
    /// and recurse once with SetToValue. Always returns true.
    /// </summary>
    public static bool UpdateHealth(PlayerData playerData, Operation healthOp, int healthValue, DamageToken.RepairOrder repairOrder)
    {
        var ship = playerData.Flagship;
        // healthLoss holds the ship's current health; missingHealth is the amount a full heal
        // needs.
        int healthLoss = ship.Health;
        int healthMax = ship.MaxHealth;
        int missingHealth = healthMax - healthLoss;

        // A negative AddValue becomes damage: AddValue -5 turns into SubValue 5.
        if (healthValue < 0 && healthOp == Operation.AddValue)
        {
            healthOp = Operation.SubValue;
            healthValue = -healthValue;
            repairOrder = DamageToken.RepairOrder.StationRepairOrder;
        }
        
        switch (healthOp)
        {
            case Operation.SetToMax:
                ship.Heal(missingHealth, repairOrder);
                break;
            case Operation.SetToZero:
                ship.TakeDamage(healthLoss);
                break;
            case Operation.SetToValue:
            {
                // Example: health 30 with target 50 gives delta 20 and heals 20; target 10 deals
                // 20 damage; equal values do nothing.
                int delta = healthValue - healthLoss;
                if (delta > 0)
                    ship.Heal(delta, repairOrder);
                else if (delta < 0)
                    ship.TakeDamage(-delta);
            }
                break;
            case Operation.AddValue:
            case Operation.IncrementByOne:
                ship.Heal(healthOp == Operation.AddValue ? healthValue : 1, repairOrder);
                break;
            case Operation.SubValue:
                ship.TakeDamage(healthValue);
                break;
            case Operation.SubValueButNo0:
                // Damage stops at 1 health: health 10 with value 15 deals 9.
                ship.TakeDamage(healthValue >= healthLoss ? healthLoss - 1 : healthValue);
                break;
                case Operation.SetToPercentage:
            case Operation.SetToPercentageIndividually:
                // Percentage of current health: health 80 with value 50 targets 40; negative
                // values count as 0.
                int healthValueSet = Mathf.Clamp(ship.Health * Mathf.Max(healthValue, 0) / 100, 0, ship.MaxHealth);
                return UpdateHealth(playerData, Operation.SetToValue, healthValueSet, repairOrder);
            case Operation.SetToPercentageFromMax:
            case Operation.SetToPercentageFromMaxIndividually:
                // Percentage of max health with the value clamped to 0..100: max 120 with value
                // 150 targets 120.
                int healthValue_ = (ship.MaxHealth * Mathf.Clamp(healthValue, 0, 100)) / 100;
                return UpdateHealth(playerData, Operation.SetToValue, healthValue_, repairOrder);
        }

        return true;
    }

    /// <summary>
    /// Forwards each case to the matching PlayerResource method, which applies its own limits and
    /// records the reason; SetToMax targets SoftMax. None does nothing, and the result is always
    /// true.
    /// </summary>
    public static bool UpdateResource(PlayerResource r, Operation op, int value, string reason)
    {
        switch (op)
        {
            case Operation.SetToMax:
                r.Set(r.SoftMax, reason);
                break;
            case Operation.SetToZero:
                r.Set(0, reason);
                break;
            case Operation.SetToValue:
                r.Set(value, reason);
                break;
            case Operation.AddValue:
                r.Add(value, reason);
                break;
            case Operation.IncrementByOne:
                r.Add(1, reason);
                break;
            case Operation.SubValue:
                r.Consume(value, reason);
                break;
            case Operation.SubValueButNo0:
                r.ConsumeButNotAll(value, reason);
                break;
            case Operation.SetToPercentage:
                r.SetToPercent(value, reason);
                break;
            case Operation.SetToPercentageFromMax:
                r.SetToPercentFromSoftMax(value, reason);
                break;
            case Operation.SetToPercentageIndividually:
                r.SetToPercentIndividually(value, reason);
                break;
            case Operation.SetToPercentageFromMaxIndividually:
                r.SetToPercentFromSoftMaxIndividually(value, reason);
                break;
        }

        return true;
    }

    /// <summary>
    /// Spreads crewHealthValue over a random subset of the owner's controllable crew, one point at
    /// a time. Example: value 5 with limit 2 keeps two crew who need healing and heals a random one
    /// of them five times. Once every kept crewmember is full, leftover points are dropped.
    /// </summary>
    public static void UpdateCrewHealth(PlayerData pd, int crewHealthValue, int divideBetweenHowManyCrew, bool noKill)
    {
        if (crewHealthValue == 0 || divideBetweenHowManyCrew <= 0)
            return;
        
        var ow = pd.Ownership.GetOwner();
        var allCrew = PerFrameCache.CachedCrewmembers.FindAll(c => c != null && c.IsControllable && c.Ownership.GetOwner() == ow);
        if (crewHealthValue > 0)
        {
            allCrew.RemoveAll(c => c.HasFullHealth);
        }
        else
        {
            // For damage, crew already at the floor (1 with noKill, else 0) are left out.
            allCrew.RemoveAll(c => c.Health <= (noKill ? 1 : 0));
        }

        SolretorUtil.Shuffle(allCrew);

        // After the shuffle, dropping from the front keeps a random subset of at most
        // divideBetweenHowManyCrew crew.
        while (allCrew.Count > divideBetweenHowManyCrew)
        {
            allCrew.RemoveAt(0);
        }

        while (crewHealthValue > 0 && allCrew.Count > 0)
        {
            var crew = allCrew.RandomElement();
            crew.Heal(1);
            crewHealthValue -= 1;
            // Crew who reach full health, or the damage floor below, leave the list so further
            // points go to the others.
            if (crew.HasFullHealth)
                allCrew.Remove(crew);
        }

        while (crewHealthValue < 0 && allCrew.Count > 0)
        {
            var crew = allCrew.RandomElement();
            crew.TakeDamage(1);
            crewHealthValue += 1;
            if (crew.Health <= (noKill ? 1 : 0))
                allCrew.Remove(crew);
        }
    }

    /// <summary>
    /// Works like UpdateCrewHealth but changes MaxHealth, and does not filter crew by their current
    /// health.
    /// </summary>
    public static void UpdateCrewMaxHealth(PlayerData pd, int crewMaxHealthValue, int divideBetweenHowManyCrew)
    {
        if (crewMaxHealthValue == 0 || divideBetweenHowManyCrew <= 0)
            return;
        
        var ow = pd.Ownership.GetOwner();
        var allCrew = PerFrameCache.CachedCrewmembers.FindAll(c => c != null && c.IsControllable && c.Ownership.GetOwner() == ow);
        
        SolretorUtil.Shuffle(allCrew);
        while (allCrew.Count > divideBetweenHowManyCrew)
        {
            allCrew.RemoveAt(0);
        }
        
        // This loop stops when the list is empty.
        while (crewMaxHealthValue > 0 && allCrew.Count > 0)
        {
            // Each pass adds one max health to a random kept crewmember; for example, value 3 with
            // two kept crew hands out three single points.
            var crew = allCrew.RandomElement();
            crew.MaxHealth += 1;
            --crewMaxHealthValue;
        }

        while (crewMaxHealthValue < 0 && allCrew.Count > 0)
        {
            var crew = allCrew.RandomElement();
            // Max health never drops below 1; crew at 1 leave the list, so any remaining reduction
            // is dropped once all kept crew reach 1.
            if (crew.MaxHealth > 1)
            {
                crew.MaxHealth -= 1;
                ++crewMaxHealthValue;
            }
            else
            {
                allCrew.Remove(crew);
            }
        }
    }

    /// <summary>
    /// Turns crewOp into a signed change in controllable crew count and passes it to
    /// UpdateCrewCount, which spawns or removes crew. Returns false for SetToMax and the FromMax
    /// percentages, which have no crew maximum to work from.
    /// </summary>
    public static bool UpdateCrew(PlayerData pd, Operation crewOp, int crewValue, bool crewDidntDie, FsmArray crewmemberPool, string reason,
        Ship.TaskArea spawnArea, Ship.TaskArea moveToArea, string nameOverride, string descriptionOverride, string crewDeathMessage)
    {
        int crewCountBeforeOp = pd.ControllableCrewCount;
        
        switch (crewOp)
        {
            case Operation.SetToMax:
                Debug.LogError("Can't set crew to max");
                return false;
            case Operation.SetToZero:
                UpdateCrewCount(-pd.ControllableCrewCount, crewDidntDie, crewmemberPool, pd.Ships, spawnArea, moveToArea, nameOverride, descriptionOverride, crewDeathMessage);
                break;
            case Operation.SetToValue:
                UpdateCrewCount(crewValue - pd.ControllableCrewCount, crewDidntDie, crewmemberPool, pd.Ships, spawnArea, moveToArea, nameOverride, descriptionOverride, crewDeathMessage);
                break;
            case Operation.AddValue:
            case Operation.IncrementByOne:
            {
                // Example: 5 crew with AddValue 3 gives target 8 and delta +3; the target is
                // clamped to 0..MAX_CREW_SAFETY_LIMIT.
                var finalCrewCount = Mathf.Clamp(pd.ControllableCrewCount + (crewOp == Operation.AddValue ? crewValue : 1), 0, PlayerData.MAX_CREW_SAFETY_LIMIT);
                UpdateCrewCount(finalCrewCount - pd.ControllableCrewCount, crewDidntDie, crewmemberPool, pd.Ships, spawnArea, moveToArea, nameOverride, descriptionOverride, crewDeathMessage);
            } break;
            case Operation.SubValue:
            case Operation.SubValueButNo0:
            {
                // SubValueButNo0 keeps at least one: 3 crew minus 5 clamps to 1, so delta is -2.
                var finalCrewCount = Mathf.Clamp(pd.ControllableCrewCount - crewValue, crewOp == Operation.SubValueButNo0 ? 1 : 0, PlayerData.MAX_CREW_SAFETY_LIMIT);
                UpdateCrewCount(finalCrewCount - pd.ControllableCrewCount, crewDidntDie, crewmemberPool, pd.Ships, spawnArea, moveToArea, nameOverride, descriptionOverride, crewDeathMessage);
            }   break;
            case Operation.SetToPercentage:
            case Operation.SetToPercentageIndividually:
                // Percentage of current crew, rounded down by integer division: 7 crew at 50 gives
                // 3.
                var newCrewCountInPercent = Mathf.Clamp((pd.ControllableCrewCount * Mathf.Max(crewValue, 0)) / 100, 0, PlayerData.MAX_CREW_SAFETY_LIMIT);
                UpdateCrewCount(newCrewCountInPercent - pd.ControllableCrewCount, crewDidntDie, crewmemberPool, pd.Ships, spawnArea, moveToArea, nameOverride, descriptionOverride, crewDeathMessage);
                break;
            case Operation.SetToPercentageFromMax:
            case Operation.SetToPercentageFromMaxIndividually:
                Debug.LogError("Can't set crew to percentage from max, there's no max crew");
                return false;
            case Operation.None:
            default:
                return true;
        }

        // The reason is recorded only when the count actually changed, compared with the count
        // saved before the switch.
        if (pd.ControllableCrewCount != crewCountBeforeOp && !string.IsNullOrEmpty(reason))
            pd.crewChangeReasons.Add(reason);

        return true;
    }

    /// <summary>
    /// Changes RepPoints and, when the value changed and a reason is given, records that reason.
    /// Returns false for SetToMax and the FromMax percentages, which have no maximum to refer to.
    /// </summary>
    public static bool UpdateRepPoints(PlayerData pd, Operation repPointsOp, int repPointsValue, string reason)
    {
        int beforeOp = pd.RepPoints;
        
        switch (repPointsOp)
        {
            case Operation.SetToMax:
                Debug.LogError("Can't set repPoints to max");
                return false;
            case Operation.SetToZero:
                pd.RepPoints = 0;
                break;
            case Operation.SetToValue:
                pd.RepPoints = repPointsValue;
                break;
            case Operation.AddValue:
                // AddValue and SubValue clamp at 0 (SubValueButNo0 at 1); SetToValue and
                // IncrementByOne apply no clamp.
                pd.RepPoints = Mathf.Max(pd.RepPoints + repPointsValue, 0);
                break;
            case Operation.IncrementByOne:
                pd.RepPoints += 1;
                break;
            case Operation.SubValue:
            case Operation.SubValueButNo0:
                pd.RepPoints = Mathf.Max(pd.RepPoints - repPointsValue, repPointsOp == Operation.SubValueButNo0 ? 1 : 0);
                break;
            case Operation.SetToPercentage:
            case Operation.SetToPercentageIndividually:
                // Example: 250 at 50 gives 125; integer division rounds down.
                pd.RepPoints = (pd.RepPoints * Mathf.Max(repPointsValue, 0)) / 100;
                break;
            case Operation.SetToPercentageFromMax:
            case Operation.SetToPercentageFromMaxIndividually:
                Debug.LogError("Can't set repPoints to percentage from max");
                return false;
            case Operation.None:
            default:
                return true;
        }

        if (pd.RepPoints != beforeOp && !string.IsNullOrEmpty(reason))
            pd.repPointsChangeReasons.Add(reason);
    
        return true;
    }

    /// <summary>
    /// Follows the same rules as UpdateRepPoints, applied to Credits and creditsChangeReasons.
    /// </summary>
    public static bool UpdateCredits(PlayerData pd, Operation op, int value, string reason)
    {
        int beforeOp = pd.Credits;
        
        switch (op)
        {
            case Operation.SetToMax:
                Debug.LogError("Can't set credits to max");
                return false;
            case Operation.SetToZero:
                pd.Credits = 0;
                break;
            case Operation.SetToValue:
                pd.Credits = value;
                break;
            case Operation.AddValue:
                pd.Credits = Mathf.Max(pd.Credits + value, 0);
                break;
            case Operation.IncrementByOne:
                pd.Credits += 1;
                break;
            case Operation.SubValue:
            case Operation.SubValueButNo0:
                pd.Credits = Mathf.Max(pd.Credits - value, op == Operation.SubValueButNo0 ? 1 : 0);
                break;
            case Operation.SetToPercentage:
            case Operation.SetToPercentageIndividually:
                pd.Credits = (pd.Credits * Mathf.Max(value, 0)) / 100;
                break;
            case Operation.SetToPercentageFromMax:
            case Operation.SetToPercentageFromMaxIndividually:
                Debug.LogError("Can't set credits to percentage from max");
                return false;
            case Operation.None:
            default:
                return true;
        }

        if (pd.Credits != beforeOp && !string.IsNullOrEmpty(reason))
            pd.creditsChangeReasons.Add(reason);
    
        return true;
    }

}
}
