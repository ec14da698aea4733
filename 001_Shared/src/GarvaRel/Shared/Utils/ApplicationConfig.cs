/*
 * Lazily resolves IApplicationConfig from DiContainer.Default on first access and caches it. The
 * lock lets concurrent first calls share one resolved object, and the private constructor leaves
 * Instance as the only entry point.
 */
using GarvaRel.Shared.Interface;

namespace GarvaRel.Shared.Utils
{
    #region ApplicationConfig
    public class ApplicationConfig
    {
        static IApplicationConfig instance = null;
        static readonly object configlock = new object();

        ApplicationConfig()
        {
        }

        public static IApplicationConfig Instance
        {
            get
            {
                lock (configlock)
                {
                    if (instance == null)
                    {
                        instance = DiContainer.Default.Resolve<IApplicationConfig>();
                    }

                    return instance;
                }
            }
        }
    }
    #endregion
}
