/*
 * Registers with StructureMap how to get the single IBrand for the process and how to wire the
 * other interfaces in the branding assembly. The IBrand factory pulls the license manager and the
 * resource dictionary register from the container. It reads the company brand that the license
 * reports, builds the matching brand object and lets that object add its theme dictionaries before
 * handing it out. The registration is a singleton, so the license is read and the theme override
 * applied only when IBrand is first resolved. Later resolutions reuse that same object.
 */
using Privenex.Branding.Brands;
using Sentinel.Licensing;
using StructureMap;
using Utils.Wpf.Common.Generic;

namespace Privenex.Branding
{
    public class BrandingRegistry : Registry
    {
        public BrandingRegistry()
        {
            // The lambda puts off all brand work until IBrand is first requested, so the license
            // manager must already be registered and able to report a brand by then. Singleton
            // keeps that first instance, so a license change afterwards neither changes the brand
            // nor re-runs the theme override.
            For<IBrand>()
                .Use(ctx => GetCurrentBrand(
                    ctx.GetInstance<ILicenseManager>(),
                    ctx.GetInstance<IResourceDictionaryRegister>()))
                .Singleton();

            // Convention scan of the assembly that calls Scan, which is this branding assembly.
            // StructureMap's default conventions pair an interface IName with a concrete class
            // Name found there. The brand classes shown put a prefix before Brand, so the
            // convention does not pick them for IBrand; the factory above does.
            Scan(scanner =>
            {
                scanner.TheCallingAssembly();
                scanner.WithDefaultConventions();
            });
        }

        /// <summary>
        /// Builds a new brand object on every call and applies its theme. The singleton
        /// registration turns this into one shared instance.
        /// </summary>
        private static IBrand GetCurrentBrand(ILicenseManager licenseManager, IResourceDictionaryRegister resourceDictionaryRegister)
        {
            // Both arguments are checked before use, so a null dependency fails here with an
            // ArgumentNullException that names the parameter.
            if (licenseManager == null)
            {
                throw new System.ArgumentNullException("licenseManager");
            }

            if (resourceDictionaryRegister == null)
            {
                throw new System.ArgumentNullException("resourceDictionaryRegister");
            }

            CompanyBrand companyBrand = licenseManager.GetCompanyBrand();
            IBrand brand;
            // One case per supported enum member, twenty in all, and each constructs a fresh brand
            // with no arguments. Adding a brand needs a new class plus a case here; no further
            // container registration is required.
            switch (companyBrand)
            {
                case CompanyBrand.DorriRo:
                    {
                        brand = new DorriRoBrand();
                        break;
                    }

                case CompanyBrand.Elnetec:
                    {
                        brand = new ElnetecBrand();
                        break;
                    }

                case CompanyBrand.NorveTix:
                    {
                        brand = new NorveTixBrand();
                        break;
                    }

                case CompanyBrand.Telrotor_Velreto:
                    {
                        brand = new TelrotorVelretoBrand();
                        break;
                    }

                case CompanyBrand.LorvoDex:
                    {
                        brand = new LorvoDexBrand();
                        break;
                    }

                case CompanyBrand.Ralvirio:
                    {
                        brand = new RalvirioBrand();
                        break;
                    }

                case CompanyBrand.Zalraria:
                    {
                        brand = new ZalrariaBrand();
                        break;
                    }

                case CompanyBrand.WelroVex:
                    {
                        brand = new WelroVexBrand();
                        break;
                    }

                case CompanyBrand.Salt:
                    {
                        brand = new SaltBrand();
                        break;
                    }

                case CompanyBrand.Veltenor:
                    {
                        brand = new VeltenorBrand();
                        break;
                    }

                case CompanyBrand.Cylalix:
                    {
                        brand = new CylalixBrand();
                        break;
                    }

                case CompanyBrand.AlvarixDravovex:
                    {
                        brand = new AlvarixDravovexBrand();
                        break;
                    }

                case CompanyBrand.DorrelixSystems:
                    {
                        brand = new DorrelixSystemsBrand();
                        break;
                    }

                case CompanyBrand.BlankOem:
                    {
                        brand = new BlankOemBrand();
                        break;
                    }

                case CompanyBrand.ElneRio:
                    {
                        brand = new ElneRioBrand();
                        break;
                    }

                case CompanyBrand.SyvoTra:
                    {
                        brand = new SyvoTraBrand();
                        break;
                    }

                case CompanyBrand.BeltaVan:
                    {
                        brand = new BeltaVanBrand();
                        break;
                    }

                case CompanyBrand.LorleRel:
                    {
                        brand = new LorleRelBrand();
                        break;
                    }

                case CompanyBrand.PelvoZo:
                    {
                        brand = new PelvoZoBrand();
                        break;
                    }

                case CompanyBrand.Valsabex:
                    {
                        brand = new ValsabexBrand();
                        break;
                    }

                // Any value without a case ends here, including a numeric value cast to the enum
                // that names no member. The exception leaves the IBrand factory, so resolving
                // IBrand fails and no theme is applied.
                default:
                    {
                        throw new System.NotSupportedException("Company brand from loaded license is not supported.");
                    }
            }

            // Runs once per built brand, before the object is returned and cached, so its
            // dictionaries are registered before any consumer sees the brand. Brands with an empty
            // override add nothing to the register.
            brand.OverrideDefaultDesignTheme(resourceDictionaryRegister);
            return brand;
        }
    }
}
