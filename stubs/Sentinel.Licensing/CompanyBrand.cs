// Stand-in for Sentinel.Licensing, which no registry here serves: the brand a licence carries.
namespace Sentinel.Licensing
{
    public enum CompanyBrand
    {
        BlankOem,
        AlvarixDravovex,
        BeltaVan,
        Cylalix,
        DorrelixSystems,
        DorriRo,
        ElneRio,
        Elnetec,
        LorleRel,
        LorvoDex,
        NorveTix,
        PelvoZo,
        Ralvirio,
        Salt,
        SyvoTra,
        Telrotor_Velreto,
        Valsabex,
        Veltenor,
        WelroVex,
        Zalnera,
        Zalraria,
    }
}
