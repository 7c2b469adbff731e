/*
 * Declares the BepInEx plugin entry point, whose attributes mark two other plugins as hard
 * dependencies. When Unity calls Awake, it registers the energy shield buff first and then creates
 * the character registration object, which the plugin keeps in a field.
 */
using BepInEx;
using RoR2;
using R2API;
using R2API.Utils;
using R2API.Networking;
using R2API.Networking.Interfaces;
using UnityEngine;
using UnityEngine.Networking;
using KinematicCharacterController;

namespace NS_Broly
{
    [BepInDependency("com.Talnetix.KingModUtilities", BepInDependency.DependencyFlags.HardDependency)]
    [BepInDependency("com.bepis.r2api", BepInDependency.DependencyFlags.HardDependency)]

    [BepInPlugin(MOD_UID, MOD_NAME, "1.0.1")]
    public class BrolyCharacterMainPlugin : BaseUnityPlugin
    {
        public const string MOD_NAME = "BrolyZMod";
        public const string MOD_UID = "com.Talnetix.BrolyZMod";

        private BrolyCharacterRegistration m_characterRegistration;

        private void Awake()
        {
            EnergyShieldBuff.Register();
            m_characterRegistration = new BrolyCharacterRegistration();
        }
    }
}
