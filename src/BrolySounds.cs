/*
 * Holds fixed numeric sound event IDs. Code passes them to MainPlugin.PlayVoiceSoundEvent together
 * with the GameObject to play on, as the model swap, registration and duo handler do. They are
 * readonly statics, not const, so callers read them at run time instead of having the values
 * compiled in.
 */
namespace NS_Broly {
    public static class BrolySounds {
        public static readonly uint brl_blaster_meteor = 3665521272;
        public static readonly uint brl_broly_select = 1731100115;
        /// <summary>
        /// Played when the menu display model is entered.
        /// </summary>
        public static readonly uint brl_broly_select2 = 1093669659;
        public static readonly uint brl_charge_voices = 1568073960;
        /// <summary>
        /// Played on the dying character's GameObject from OnCharacterDeath.
        /// </summary>
        public static readonly uint brl_death_voices = 1549040066;
        public static readonly uint brl_eraser_cannon_charge = 1428461865;
        public static readonly uint brl_eraser_cannon_fire = 4288917597;
        public static readonly uint brl_eraser_cannon_fire_voice = 431216774;
        public static readonly uint brl_gigantic_charge_dash = 2439716822;
        public static readonly uint brl_gigantic_charge_start = 626531630;
        public static readonly uint brl_gigantic_cluster_explosion = 2715837467;
        public static readonly uint brl_gigantic_cluster_fire = 1672680006;
        public static readonly uint brl_gigantic_strike_throw = 162316912;
        public static readonly uint brl_grab_success = 1785347304;
        public static readonly uint brl_kiblast_fire = 3535989775;
        public static readonly uint brl_laughs = 1579557304;
        public static readonly uint brl_medium_yell_voices = 3746616478;
        public static readonly uint brl_omega_blaster_charge = 3909460716;
        public static readonly uint brl_omega_blaster_fire = 295764116;
        public static readonly uint brl_omega_blaster_laugh_voices = 1845461615;
        public static readonly uint brl_omega_blaster_start_voices = 283630838;
        public static readonly uint brl_powered_shell_passive_start = 1952662270;
        public static readonly uint brl_powered_shell_start = 633396800;
        /// <summary>
        /// Each of the eight numbered swing voices is a separate ID next to the collective
        /// brl_primary_swing_voices entry.
        /// </summary>
        public static readonly uint brl_primary_swing_voice_0 = 2234514589;
        public static readonly uint brl_primary_swing_voice_1 = 2234514588;
        public static readonly uint brl_primary_swing_voice_2 = 2234514591;
        public static readonly uint brl_primary_swing_voice_3 = 2234514590;
        public static readonly uint brl_primary_swing_voice_4 = 2234514585;
        public static readonly uint brl_primary_swing_voice_5 = 2234514584;
        public static readonly uint brl_primary_swing_voice_6 = 2234514587;
        public static readonly uint brl_primary_swing_voice_7 = 2234514586;
        public static readonly uint brl_primary_swing_voices = 764932243;
        /// <summary>
        /// Played on the readying character from OnCharacterReadyUp.
        /// </summary>
        public static readonly uint brl_readyup_voice = 1533696335;
        /// <summary>
        /// Returned by BrolyDuoSkillHandler.GetRequestSoundID.
        /// </summary>
        public static readonly uint brl_request_voice = 3987671486;
        /// <summary>
        /// The LSSJ transformation has separate IDs for a full cutscene, a fast cutscene and a
        /// plain start.
        /// </summary>
        public static readonly uint brl_transform_lssj_cutscene_fast_start = 356542508;
        public static readonly uint brl_transform_lssj_cutscene_start = 469058221;
        public static readonly uint brl_transform_lssj_start = 1194107724;
        public static readonly uint brl_transform_ssja_voice = 2933322743;
    }
}
