// The start's prefabs, locomotive fittings: lights, wipers, sounds, exhaust smoke and the cab's
// levers and speed needle of the player's locos, and the exhaust of the AI locos. Added to the
// loco prefabs by Prefabs.CreateVehicle. The art is missing, so these are empty objects holding
// the components the game drives.
//
// Object names (under the loco's Body): LightsDim, LightsFull (TrainLights' light sets), Wipers
// (Animator), Exhaust (ParticleSystem), Cab with Levers (Throttle, Reverser, TrainBrake,
// DynamicBrake: LocoSwitch, each with a Handle) and SpeedNeedle; the sounds are "audio" objects
// made by LocoSoundController, their clips named Horn, Brake, Engine, Turbo, Attach, Ride,
// DoorsOpen, DoorsClose.
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Fits a locomotive prefab as the Unity project's loco prefabs are fitted.
/// </summary>
public static class LocoFittings
{
    /// <summary>Layer of tunnel roofs, which the AI locos' exhaust looks for above them (the map
    /// has no tunnel).</summary>
    public const int TunnelLayer = 9;

    /// <summary>Needle degrees per mph: a dial of 240 degrees up to 120 mph.</summary>
    const float NeedleDegreesPerMph = 2f;

    /// <summary>A cab lever's throw: from upright to 60 degrees forward, in one second.</summary>
    static readonly Quaternion LeverMin = Quaternion.identity;
    static readonly Quaternion LeverMax = Quaternion.Euler(60f, 0f, 0f);
    const float LeverSpeed = 1f;

    public static void Add(TrainLocomotivePseudoPhysic loco, bool player, float length, float height)
    {
        Transform body = loco.Body.transform;
        ParticleSystem exhaust = Child(body, "Exhaust", new Vector3(0f, height, length * 0.25f)).AddComponent<ParticleSystem>();
        if (!player)
        {
            TrainAiSmokeController smoke = exhaust.gameObject.AddComponent<TrainAiSmokeController>();
            smoke.smokeParticleSystem = exhaust;
            smoke.layerMask = 1 << TunnelLayer;
            return;
        }
        GameObject root = loco.gameObject;

        TrainLights lights = root.AddComponent<TrainLights>();
        lights.loco = loco;
        lights.lights = new[] { Child(body, "LightsDim", Vector3.zero), Child(body, "LightsFull", Vector3.zero) };
        foreach (GameObject set in lights.lights)
        {
            set.SetActive(false);
        }

        root.AddComponent<LocoWipers>().wipersAnimator = Child(body, "Wipers", new Vector3(0f, height - 1f, length * 0.5f - 1f)).AddComponent<Animator>();

        LocoDieselSmoke dieselSmoke = root.AddComponent<LocoDieselSmoke>();
        dieselSmoke.smokeParticles = new List<ParticleSystem> { exhaust };

        LocoSoundController sound = root.AddComponent<LocoSoundController>();
        sound.horn = Clip("Horn");
        sound.hornVolume = 1f;
        sound.brake = Clip("Brake");
        sound.brakeVolume = 1f;
        sound.engine = Clip("Engine");
        sound.engineVolume = 1f;
        sound.turbo = Clip("Turbo");
        sound.turboVolume = 1f;
        sound.attach = Clip("Attach");
        sound.attachVolume = 1f;
        sound.ride = Clip("Ride");
        sound.rideVolume = 1f;
        sound.doorsOpen = Clip("DoorsOpen");
        sound.doorsOpenvolume = 1f;
        sound.doorsClose = Clip("DoorsClose");
        sound.doorsClosevolume = 1f;

        GameObject cab = Child(body, "Cab", new Vector3(0f, height - 1.5f, length * 0.5f - 3f));
        Transform levers = Child(cab.transform, "Levers", Vector3.zero).transform;
        LocoControlPanel panel = root.AddComponent<LocoControlPanel>();
        panel.locoControlPanelGameObject = cab;
        panel.throttle = Lever(levers, "Throttle", LeverMin);
        // The reverser starts forward, as the engine does.
        panel.direction = Lever(levers, "Reverser", LeverMax);
        panel.trainBrake = Lever(levers, "TrainBrake", LeverMin);
        panel.dynamicBrake = Lever(levers, "DynamicBrake", LeverMin);
        panel.speedNeedle = Child(cab.transform, "SpeedNeedle", Vector3.zero);
        panel.speedNedleMPHToAngle = NeedleDegreesPerMph;

        root.AddComponent<LocoMultiple>();
    }

    static LocoSwitch Lever(Transform levers, string name, Quaternion start)
    {
        GameObject go = Child(levers, name, Vector3.zero);
        go.transform.localRotation = start;
        Child(go.transform, "Handle", new Vector3(0f, 0.3f, 0f));
        LocoSwitch lever = go.AddComponent<LocoSwitch>();
        lever.wMin = LeverMin;
        lever.wMax = LeverMax;
        lever.speed = LeverSpeed;
        return lever;
    }

    static AudioClip Clip(string name)
    {
        return AudioClip.Create(name, 44100, 1, 44100, false);
    }

    static GameObject Child(Transform parent, string name, Vector3 localPosition)
    {
        GameObject go = new GameObject(name);
        go.transform.SetParent(parent, false);
        go.transform.localPosition = localPosition;
        return go;
    }
}
