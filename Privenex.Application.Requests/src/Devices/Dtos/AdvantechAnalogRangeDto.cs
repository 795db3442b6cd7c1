using System.ComponentModel.DataAnnotations;
using Privenex.Application.Requests.Resources;

namespace Privenex.Application.Requests.Devices.Dtos
{
    public enum AdvantechAnalogRangeDto
    {
        /// <summary>
        /// Custom value.
        /// </summary>
        [Display(ResourceType = typeof(Strings), Name = "Custom")]
        V_OMIT = -1,

        /// <summary>
        /// -15 ~ +15 V
        /// </summary>
        [Display(Name = "±15 V")]
        V_Neg15To15 = 0,

        /// <summary>
        /// -10 ~ +10 V
        /// </summary>
        [Display(Name = "±10 V")]
        V_Neg10To10 = 1,

        /// <summary>
        /// -5 ~ +5 V
        /// </summary>
        [Display(Name = "±5 V")]
        V_Neg5To5 = 2,

        /// <summary>
        /// -2.5 ~ +2.5 V
        /// </summary>
        [Display(Name = "±2.5 V")]
        V_Neg2pt5To2pt5 = 3,

        /// <summary>
        /// -1.25 ~ +1.25 V
        /// </summary>
        [Display(Name = "±1.25 V")]
        V_Neg1pt25To1pt25 = 4,

        /// <summary>
        /// -1 ~ +1 V
        /// </summary>
        [Display(Name = "±1 V")]
        V_Neg1To1 = 5,

        /// <summary>
        /// 0 ~ 15 V
        /// </summary>
        [Display(Name = "0 - 15 V")]
        V_0To15 = 6,

        /// <summary>
        /// 0 ~ 10 V
        /// </summary>
        [Display(Name = "0 - 10 V")]
        V_0To10 = 7,

        /// <summary>
        /// 0 ~ 5 V
        /// </summary>
        [Display(Name = "0 - 5 V")]
        V_0To5 = 8,

        /// <summary>
        /// 0 ~ 2.5 V
        /// </summary>
        [Display(Name = "0 - 2.5 V")]
        V_0To2pt5 = 9,

        /// <summary>
        /// 0 ~ 1.25 V
        /// </summary>
        [Display(Name = "0 - 1.25 V")]
        V_0To1pt25 = 10,

        /// <summary>
        /// 0 ~ 1 V
        /// </summary>
        [Display(Name = "0 - 1 V")]
        V_0To1 = 11,

        /// <summary>
        /// -625 ~ 625 mV
        /// </summary>
        [Display(Name = "±625 mV")]
        mV_Neg625To625 = 12,

        /// <summary>
        /// -500 ~ 500 mV
        /// </summary>
        [Display(Name = "±500 mV")]
        mV_Neg500To500 = 13,

        /// <summary>
        /// -312.5 ~ 312.5 mV
        /// </summary>
        [Display(Name = "±312.5 mV")]
        mV_Neg312pt5To312pt5 = 14,

        /// <summary>
        /// -200 ~ 200 mV
        /// </summary>
        [Display(Name = "±200 mV")]
        mV_Neg200To200 = 15,

        /// <summary>
        /// -150 ~ 150 mV
        /// </summary>
        [Display(Name = "±150 mV")]
        mV_Neg150To150 = 16,

        /// <summary>
        /// -100 ~ 100 mV
        /// </summary>
        [Display(Name = "±100 mV")]
        mV_Neg100To100 = 17,

        /// <summary>
        /// -50 ~ 50 mV
        /// </summary>
        [Display(Name = "±50 mV")]
        mV_Neg50To50 = 18,

        /// <summary>
        /// -30 ~ 30 mV
        /// </summary>
        [Display(Name = "±30 mV")]
        mV_Neg30To30 = 19,

        /// <summary>
        /// -20 ~ 20 mV
        /// </summary>
        [Display(Name = "±20 mV")]
        mV_Neg20To20 = 20,

        /// <summary>
        /// -15 ~ 15 mV
        /// </summary>
        [Display(Name = "±15 mV")]
        mV_Neg15To15 = 21,

        /// <summary>
        /// -10 ~ 10 mV
        /// </summary>
        [Display(Name = "±10 mV")]
        mV_Neg10To10 = 22,

        /// <summary>
        /// -5 ~ +5 mV
        /// </summary>
        [Display(Name = "±5 mV")]
        mV_Neg5To5 = 23,

        /// <summary>
        /// 0 ~ 625 mV
        /// </summary>
        [Display(Name = "0 - 625 mV")]
        mV_0To625 = 24,

        /// <summary>
        /// 0 ~ 500 mV
        /// </summary>
        [Display(Name = "0 - 500 mV")]
        mV_0To500 = 25,

        /// <summary>
        /// 0 ~ 150 mV
        /// </summary>
        [Display(Name = "0 - 150 mV")]
        mV_0To150 = 26,

        /// <summary>
        /// 0 ~ 100 mV
        /// </summary>
        [Display(Name = "0 - 100 mV")]
        mV_0To100 = 27,

        /// <summary>
        /// 0 ~ 50 mV
        /// </summary>
        [Display(Name = "0 - 50 mV")]
        mV_0To50 = 28,

        /// <summary>
        /// 0 ~ 20 mV
        /// </summary>
        [Display(Name = "0 - 20 mV")]
        mV_0To20 = 29,

        /// <summary>
        /// 0 ~ 15 mV
        /// </summary>
        [Display(Name = "0 - 15 mV")]
        mV_0To15 = 30,

        /// <summary>
        /// 0 ~ 10 mV
        /// </summary>
        [Display(Name = "0 - 10 mV")]
        mV_0To10 = 31,

        /// <summary>
        /// -20 ~ +20 mA
        /// </summary>
        [Display(Name = "±20 mA")]
        mA_Neg20To20 = 32,

        /// <summary>
        /// 0 ~ 20 mA
        /// </summary>
        [Display(Name = "0 - 20 mA")]
        mA_0To20 = 33,

        /// <summary>
        /// 4 ~ 20 mA
        /// </summary>
        [Display(Name = "4 - 20 mA")]
        mA_4To20 = 34,

        /// <summary>
        /// 0 ~ 24 mA
        /// </summary>
        [Display(Name = "0 - 24 mA")]
        mA_0To24 = 35,

        /// <summary>
        /// -2 ~ +2 V
        /// </summary>
        [Display(Name = "±2 V")]
        V_Neg2To2 = 36,

        /// <summary>
        /// -4 ~ +4 V
        /// </summary>
        [Display(Name = "±4 V")]
        V_Neg4To4 = 37,

        /// <summary>
        /// -20 ~ +20 V
        /// </summary>
        [Display(Name = "±20 V")]
        V_Neg20To20 = 38,

        /// <summary>
        /// T/C J type 0 ~ 760 degree C
        /// </summary>
        [Display(Name = "T/C J type 0~760 °C")]
        Jtype_0To760C = 0x8000,

        /// <summary>
        /// T/C K type 0 ~ 1370 degree C
        /// </summary>
        [Display(Name = "T/C K type 0~1370 °C")]
        Ktype_0To1370C = 0x8001,

        /// <summary>
        /// T/C T type -100 ~ 400 degree C
        /// </summary>
        [Display(Name = "T/C T type -100~400 °C")]
        Ttype_Neg100To400C = 0x8002,

        /// <summary>
        /// T/C E type 0 ~ 1000 degree C
        /// </summary>
        [Display(Name = "T/C E type 0~1000 °C")]
        Etype_0To1000C = 0x8003,

        /// <summary>
        /// T/C R type 500 ~ 1750 degree C
        /// </summary>
        [Display(Name = "T/C R type 500~1750 °C")]
        Rtype_500To1750C = 0x8004,

        /// <summary>
        /// T/C S type 500 ~ 1750 degree C
        /// </summary>
        [Display(Name = "T/C S type 500~1750 °C")]
        Stype_500To1750C = 0x8005,

        /// <summary>
        /// T/C B type 500 ~ 1800 degree C
        /// </summary>
        [Display(Name = "T/C B type 500~1800 °C")]
        Btype_500To1800C = 0x8006,

        /// <summary>
        /// Pt392 -50 ~ 150 degree C
        /// </summary>
        [Display(Name = "Pt392 -50~150 °C")]
        Pt392_Neg50To150 = 0x8007,

        /// <summary>
        /// Pt385 -200 ~ 200 degree C
        /// </summary>
        [Display(Name = "Pt385 -200~200 °C")]
        Pt385_Neg200To200 = 0x8008,

        /// <summary>
        /// Pt385 0 ~ 400 degree C
        /// </summary>
        [Display(Name = "Pt385 0~400 °C")]
        Pt385_0To400 = 0x8009,

        /// <summary>
        /// Pt385 -50 ~ 150 degree C
        /// </summary>
        [Display(Name = "Pt385 -50~150 °C")]
        Pt385_Neg50To150 = 0x800A,

        /// <summary>
        /// Pt385 -100 ~ 100 degree C
        /// </summary>
        [Display(Name = "Pt385 -100~100 °C")]
        Pt385_Neg100To100 = 0x800B,

        /// <summary>
        /// Pt385 0 ~ 100 degree C
        /// </summary>
        [Display(Name = "Pt385 0~100 °C")]
        Pt385_0To100 = 0x800C,

        /// <summary>
        /// Pt385 0 ~ 200 degree C
        /// </summary>
        [Display(Name = "Pt385 0~200 °C")]
        Pt385_0To200 = 0x800D,

        /// <summary>
        /// Pt385 0 ~ 600 degree C
        /// </summary>
        [Display(Name = "Pt385 0~600 °C")]
        Pt385_0To600 = 0x800E,

        /// <summary>
        /// Pt392 -100 ~ 100 degree C
        /// </summary>
        [Display(Name = "Pt392 -100~100 °C")]
        Pt392_Neg100To100 = 0x800F,

        /// <summary>
        /// Pt392 0 ~ 100 degree C
        /// </summary>
        [Display(Name = "Pt392 0~100 °C")]
        Pt392_0To100 = 0x8010,

        /// <summary>
        /// Pt392 0 ~ 200 degree C
        /// </summary>
        [Display(Name = "Pt392 0~200 °C")]
        Pt392_0To200 = 0x8011,

        /// <summary>
        /// Pt392 0 ~ 600 degree C
        /// </summary>
        [Display(Name = "Pt392 0~600 °C")]
        Pt392_0To600 = 0x8012,

        /// <summary>
        /// Pt392 0 ~ 400 degree C
        /// </summary>
        [Display(Name = "Pt392 0~400 °C")]
        Pt392_0To400 = 0x8013,

        /// <summary>
        /// Pt392 -200 ~ 200 degree C
        /// </summary>
        [Display(Name = "Pt392 -200~200 °C")]
        Pt392_Neg200To200 = 0x8014,

        /// <summary>
        /// Pt1000 -40 ~ 160 degree C
        /// </summary>
        [Display(Name = "Pt1000 -40~160 °C")]
        Pt1000_Neg40To160 = 0x8015,

        /// <summary>
        /// Balcon500 -30 ~ 120 degree C
        /// </summary>
        [Display(Name = "Balcon500 -30~120 °C")]
        Balcon500_Neg30To120 = 0x8016,

        /// <summary>
        /// Ni518 -80 ~ 100 degree C
        /// </summary>
        [Display(Name = "Ni518 -80~100 °C")]
        Ni518_Neg80To100 = 0x8017,

        /// <summary>
        /// Ni518 0 ~ 100 degree C
        /// </summary>
        [Display(Name = "Ni518 0~100 °C")]
        Ni518_0To100 = 0x8018,

        /// <summary>
        /// Ni508 0 ~ 100 degree C
        /// </summary>
        [Display(Name = "Ni508 0~100 °C")]
        Ni508_0To100 = 0x8019,

        /// <summary>
        /// Ni508 -50 ~ 200 degree C
        /// </summary>
        [Display(Name = "Ni508 -50~200 °C")]
        Ni508_Neg50To200 = 0x801A,

        /// <summary>
        /// Thermistor 3K 0 ~ 100 degree C
        /// </summary>
        [Display(Name = "Thermistor 3K 0~100 °C")]
        Thermistor_3K_0To100 = 0x801B,

        /// <summary>
        /// Thermistor 10K 0 ~ 100 degree C
        /// </summary>
        [Display(Name = "Thermistor 10K 0~100 °C")]
        Thermistor_10K_0To100 = 0x801C,

        /// <summary>
        /// T/C J type -210 ~ 1200 degree C
        /// </summary>
        [Display(Name = "T/C J type -210~1200 °C")]
        Jtype_Neg210To1200C = 0x801D,

        /// <summary>
        /// T/C K type -270 ~ 1372 degree C
        /// </summary>
        [Display(Name = "T/C K type -270~1372 °C")]
        Ktype_Neg270To1372C = 0x801E,

        /// <summary>
        /// T/C T type -270 ~ 400 degree C
        /// </summary>
        [Display(Name = "T/C T type -270~400 °C")]
        Ttype_Neg270To400C = 0x801F,

        /// <summary>
        /// T/C E type -270 ~ 1000 degree C
        /// </summary>
        [Display(Name = "T/C E type -270~1000 °C")]
        Etype_Neg270To1000C = 0x8020,

        /// <summary>
        /// T/C R type -50 ~ 1768 degree C
        /// </summary>
        [Display(Name = "T/C R type -50~1768 °C")]
        Rtype_Neg50To1768C = 0x8021,

        /// <summary>
        /// T/C S type -50 ~ 1768 degree C
        /// </summary>
        [Display(Name = "T/C S type -50~1768 °C")]
        Stype_Neg50To1768C = 0x8022,

        /// <summary>
        /// T/C B type 40 ~ 1820 degree C
        /// </summary>
        [Display(Name = "T/C B type 40~1820 °C")]
        Btype_40To1820C = 0x8023,

        /// <summary>
        /// T/C J type -210 ~ 870 degree C
        /// </summary>
        [Display(Name = "T/C J type -210~870 °C")]
        Jtype_Neg210To870C = 0x8024,

        /// <summary>
        /// T/C R type 0 ~ 1768 degree C
        /// </summary>
        [Display(Name = "T/C R type 0~1768 °C")]
        Rtype_0To1768C = 0x8025,

        /// <summary>
        /// T/C S type 0 ~ 1768 degree C
        /// </summary>
        [Display(Name = "T/C S type 0~1768 °C")]
        Stype_0To1768C = 0x8026,

        /// <summary>
        /// T/C T type -20 ~ 135 degree C
        /// </summary>
        [Display(Name = "T/C T type -20~135 °C")]
        Ttype_Neg20To135C = 0x8027,

        /// <summary>
        /// 0 ~ 30V
        /// </summary>
        [Display(Name = "0 - 30 V")]
        V_0To30 = 0x8028,

        /// <summary>
        /// 0 ~ 3A
        /// </summary>
        [Display(Name = "0 - 3 A")]
        A_0To3 = 0x8029,

        /// <summary>
        /// Pt100 -50 ~ 150 degree C
        /// </summary>
        [Display(Name = "Pt100 -50~150 °C")]
        Pt100_Neg50To150 = 0x802A,

        /// <summary>
        /// Pt100 -200 ~ 200 degree C
        /// </summary>
        [Display(Name = "Pt100 -200~200 °C")]
        Pt100_Neg200To200 = 0x802B,

        /// <summary>
        /// Pt100 0 ~ 100 degree C
        /// </summary>
        [Display(Name = "Pt100 0~100 °C")]
        Pt100_0To100 = 0x802C,

        /// <summary>
        /// Pt100 0 ~ 200 degree C
        /// </summary>
        [Display(Name = "Pt100 0~200 °C")]
        Pt100_0To200 = 0x802D,

        /// <summary>
        /// Pt100 0 ~ 400 degree C
        /// </summary>
        [Display(Name = "Pt100 0~400 °C")]
        Pt100_0To400 = 0x802E,

        /// <summary>
        /// T/C B type 300 ~ 1820 degree C
        /// </summary>
        [Display(Name = "T/C B type 300~1820 °C")]
        Btype_300To1820C = 0x802F,

        /// <summary>
        /// ±12.5V
        /// </summary>
        [Display(Name = "±12.5 V")]
        V_Neg12pt5To12pt5 = 0x8030,

        /// <summary>
        /// ±6V
        /// </summary>
        [Display(Name = "±6 V")]
        V_Neg6To6 = 0x8031,

        /// <summary>
        /// ±3V
        /// </summary>
        [Display(Name = "±3 V")]
        V_Neg3To3 = 0x8032,

        /// <summary>
        /// ±1.5V
        /// </summary>
        [Display(Name = "±1.5 V")]
        V_Neg1pt5To1pt5 = 0x8033,

        /// <summary>
        /// ±750 mV
        /// </summary>
        [Display(Name = "±750 mV")]
        mV_Neg750To750 = 0x8034,

        /// <summary>
        /// ±375 mV
        /// </summary>
        [Display(Name = "±375 mV")]
        mV_Neg375To375 = 0x8035,

        /// <summary>
        /// ±187.5 mV
        /// </summary>
        [Display(Name = "±187.5 mV")]
        mV_Neg187pt5To187pt5 = 0x8036,

        /// <summary>
        /// RTD Pt100 3 Wire, 385
        /// </summary>
        [Display(Name = "Pt100 385 3 Wire")]
        Pt100_385_3Wire = 0x8037,

        /// <summary>
        /// RTD Pt100 24 Wire, 385
        /// </summary>
        [Display(Name = "Pt100 385 24 Wire")]
        Pt100_385_24Wire = 0x8038,

        /// <summary>
        /// RTD Pt100 3 Wire, 392
        /// </summary>
        [Display(Name = "Pt100 392 3 Wire")]
        Pt100_392_3Wire = 0x8039,

        /// <summary>
        /// RTD Pt100 24 Wire, 392
        /// </summary>
        [Display(Name = "Pt100 392 24 Wire")]
        Pt100_392_24Wire = 0x803A,

        /// <summary>
        /// RTD Pt1000 3 Wire, 385
        /// </summary>
        [Display(Name = "Pt1000 385 3 Wire")]
        Pt1000_385_3Wire = 0x803B,

        /// <summary>
        /// RTD Pt1000 24 Wire, 385
        /// </summary>
        [Display(Name = "Pt1000 385 24 Wire")]
        Pt1000_385_24Wire = 0x803C,

        /// <summary>
        /// RTD NiFe604 3 Wire, 518
        /// </summary>
        [Display(Name = "NiFe604 518 3 Wire")]
        NiFe604_518_3Wire = 0x803D,

        /// <summary>
        /// RTD NiFe604 24 Wire, 518
        /// </summary>
        [Display(Name = "NiFe604 518 24 Wire")]
        NiFe604_518_24Wire = 0x803E,

        /// <summary>
        /// RTD Balcon500 3 Wire, 518
        /// </summary>
        [Display(Name = "Balco500 518 3 Wire")]
        Balco500_518_3Wire = 0x803F,

        /// <summary>
        /// RTD Balcon500 24 Wire, 518
        /// </summary>
        [Display(Name = "Balco500 518 24 Wire")]
        Balco500_518_24Wire = 0x8040,

        /// <summary>
        /// ±12V
        /// </summary>
        [Display(Name = "±12 V")]
        V_Neg12To12 = 0x8041,

        /// <summary>
        /// T/C N type -270 ~ 1300 degree C
        /// </summary>
        [Display(Name = "T/C N type -270~1300 °C")]
        Ntype_Neg270To1300C = 0x8042,

        /// <summary>
        /// 0xC000 - 0xF000 : user customized value range type
        /// </summary>
        [Display(Name = "0xC000 - 0xF000 : user customized value range type")]
        UserCustomizedVrgStart = 0xC000,

        /// <summary>
        /// Upper end of the user-customized span that starts at 0xC000. A value between the two
        /// bounds has no member of its own, so code that maps it through Display attributes or
        /// Enum.GetName finds nothing. Range checks should use both bounds inclusively. From 0xC000
        /// (49152) to 0xF000 (61440) there are 12289 possible codes.
        /// </summary>
        [Display(Name = "0xC000 - 0xF000 : user customized value range type")]
        UserCustomizedVrgEnd = 0xF000,

        /// <summary>
        /// External reference voltage bipolar: used only for internal processing.
        /// </summary>
        [Display(Name = "External reference voltage bipolar")]
        V_ExternalRefBipolar = 0xF001,

        /// <summary>
        /// External reference voltage unipolar: used only for internal processing.
        /// </summary>
        [Display(Name = "External reference voltage unipolar")]
        V_ExternalRefUnipolar = 0xF002,
    }
}
