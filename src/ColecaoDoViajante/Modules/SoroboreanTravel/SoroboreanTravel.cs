/*
 * Rebuilds the merchant fast-travel destination list after the game's own refresh has run. Init
 * applies the patch only when the module is enabled. The postfix reaches the merchant's private
 * list fields and area-check methods through reflection resolved once per type. It clears the
 * destinations, stops on non-host clients unless the refresh is forced, and builds a list of
 * region codes from the current area, quest events, the Levant block check and an installed DLC.
 * Each code is turned into TravelData for the associated city, and the result is synced to other
 * players.
 */
using System;
using ColecaoDoViajante;
using HarmonyLib;
using System.Collections.Generic;
using System.Reflection;

namespace ColecaoDoViajante.Modules.SoroboreanTravel;

internal static class SoroboreanTravelModule
{
    /// <summary>
    /// When enabled is false nothing is patched, so the game's refresh keeps its own behaviour and
    /// no log line is written.
    /// </summary>
    internal static void Init(Harmony harmony, bool enabled)
    {
        if (!enabled)
            return;
        harmony.PatchAll(typeof(MerchantFastTravelRefreshDestinationsPatch));
        Plugin.Log.LogInfo("Modulo Viagem Soroboreana sem limites ativo.");
    }
}

/// <summary>
/// Targets the overload taking a single bool; as a postfix it runs after the game has built its own
/// list and then overwrites it.
/// </summary>
[HarmonyPatch(typeof(MerchantFastTravel), "RefreshTravelDestinations", new[] { typeof(bool) })]
internal static class MerchantFastTravelRefreshDestinationsPatch
{
    // AccessTools yields null for a member it cannot find, so every lookup here is checked before
    // use instead of failing at type initialisation.
    private static readonly FieldInfo TravelDataField = AccessTools.Field(typeof(MerchantFastTravel), "tmpCurrentTravelData");

    private static readonly FieldInfo TravelRegionsField = AccessTools.Field(typeof(MerchantFastTravel), "m_travelToRegion");

    private static readonly FieldInfo AssociatedCityField = AccessTools.Field(typeof(MerchantFastTravel), "m_currentAreaAssociatedCity");

    private static readonly MethodInfo InCierzoArea = AccessTools.Method(typeof(MerchantFastTravel), "InCierzoArea");

    private static readonly MethodInfo InBergArea = AccessTools.Method(typeof(MerchantFastTravel), "InBergArea");

    private static readonly MethodInfo InLevantArea = AccessTools.Method(typeof(MerchantFastTravel), "InLevantArea");

    private static readonly MethodInfo InMonsoonArea = AccessTools.Method(typeof(MerchantFastTravel), "InMonsoonArea");

    private static readonly MethodInfo InHarmattanArea = AccessTools.Method(typeof(MerchantFastTravel), "InHarmattanArea");

    private static readonly MethodInfo InNewSiroccoArea = AccessTools.Method(typeof(MerchantFastTravel), "InNewSiroccoArea");

    private static readonly MethodInfo CheckIfLevantBlocked = AccessTools.Method(typeof(MerchantFastTravel), "CheckIfLevantBlocked");

    [HarmonyPostfix]
    private static void RefreshTravelDestinationsPost(MerchantFastTravel __instance, bool _forceRefresh)
    {
        try
        {
            // These members are essential for traveling to work
            if (TravelDataField == null || TravelRegionsField == null || AssociatedCityField == null ||
                InCierzoArea == null || InBergArea == null || InLevantArea == null || InMonsoonArea == null ||
                InHarmattanArea == null || InNewSiroccoArea == null || CheckIfLevantBlocked == null)
            {
                Plugin.LogWarning("Viagem Soroboreana: a versao atual do jogo nao possui todos os membros esperados.");
                return;
            }

            // A field of an unexpected type makes these casts throw; the catch below turns that
            // into a logged warning.
            var travelData = (List<TravelData>)TravelDataField.GetValue(__instance);
            var regions = (List<int>)TravelRegionsField.GetValue(__instance);
            if (travelData == null || regions == null || AreaManager.Instance == null || Global.RPCManager == null)
                return;

            // Clearing comes before the host check, so a non-host client that is not forcing a
            // refresh returns with an empty list instead of the one the original method built.
            travelData.Clear();

            // In multiplayer, only the host has authoritative travel destinations.
            if (PhotonNetwork.isNonMasterClientInRoom && !_forceRefresh)
                return;

            // Only reached on the host or on a forced refresh.
            Global.RPCManager.RequestMerchantFastTravelDestinations();
            regions.Clear();

            Area currentArea = AreaManager.Instance.CurrentArea;
            // AssociatedCity runs the same area checks as below in a fixed order, so the city and
            // the current-area flags agree.
            AreaManager.AreaEnum associatedCity = AssociatedCity(currentArea, __instance);

            // Preserve the encoding expected by the game and its multiplayer synchronizer.
            AssociatedCityField.SetValue(__instance, associatedCity);

            bool currentCierzo = InArea(InCierzoArea, __instance, currentArea);
            bool currentBerg = InArea(InBergArea, __instance, currentArea);
            bool currentLevant = InArea(InLevantArea, __instance, currentArea);
            bool currentMonsoon = InArea(InMonsoonArea, __instance, currentArea);
            bool currentHarmattan = InArea(InHarmattanArea, __instance, currentArea);
            bool currentScholars = InArea(InNewSiroccoArea, __instance, currentArea);

            // A region is offered only when its quest event is absent and the player is not
            // already there; for example, standing in the Berg area makes currentBerg true, so 500
            // is skipped.
            if (!QuestEventManager.Instance.HasQuestEvent("lDHL_XMS7kKEs0uOqrLQjw") && !currentCierzo)
                regions.Add(100);

            if (!QuestEventManager.Instance.HasQuestEvent("vW4sarzBGkalTwy_KhGI6A") && !currentBerg)
                regions.Add(500);

            if (!(bool)CheckIfLevantBlocked.Invoke(__instance, null) && !currentLevant)
                regions.Add(300);

            // These two regions have no quest or block condition and are left out only when they
            // are the current area.
            if (!currentMonsoon)
                regions.Add(200);
            if (!currentHarmattan)
                regions.Add(400);

            // Unlike the earlier checks, this quest event must be present, and the DLC must be
            // installed.
            if (StoreManager.Instance.IsDlcInstalled(OTWStoreAPI.DLCs.SoleilR) && !currentScholars &&
                QuestEventManager.Instance.HasQuestEvent("eYmZGb_BJ0qAtpcwrndhTg"))
            {
                regions.Add(601);
            }

            // Destinations follow the insertion order of regions; a code for which
            // GetMerchantTravelData returns null for this city is dropped.
            foreach (int region in regions)
            {
                TravelData destination = AreaManager.Instance.GetMerchantTravelData(
                    associatedCity,
                    (AreaManager.AreaEnum)region);

                if (destination != null)
                    travelData.Add(destination);
            }

            // Sync the new destination list to other members in co-op
            MerchantFastTravel.SyncTravelDestinations();
        }
        catch (Exception exception)
        {
            // Any failure in reflection, casting or game calls ends the refresh here, so
            // travelData may be left cleared or partly filled.
            Plugin.LogWarning("Viagem Soroboreana nao atualizou os destinos: " + exception.Message);
        }
    }

    // Reflection returns a boxed bool; an exception inside the target method comes back wrapped
    // and is caught by the postfix.
    private static bool InArea(MethodInfo method, MerchantFastTravel instance, Area area)
    {
        return (bool)method.Invoke(instance, new object[] { area });
    }

    // The first matching check wins; when none match, Tutorial_Camp is returned as the associated
    // city.
    private static AreaManager.AreaEnum AssociatedCity(Area area, MerchantFastTravel instance)
    {
        if (InArea(InCierzoArea, instance, area)) return AreaManager.AreaEnum.CierzoNewbieCamp;
        if (InArea(InBergArea, instance, area)) return AreaManager.AreaEnum.Berg;
        if (InArea(InLevantArea, instance, area)) return AreaManager.AreaEnum.Levant;
        if (InArea(InMonsoonArea, instance, area)) return AreaManager.AreaEnum.Monsoon;
        if (InArea(InHarmattanArea, instance, area)) return AreaManager.AreaEnum.Harmattan;
        if (InArea(InNewSiroccoArea, instance, area)) return AreaManager.AreaEnum.NewSirocco;
        return AreaManager.AreaEnum.Tutorial_Camp;
    }
}
