/*
 * Gates module code on state held by ModuleMetaLoader. The IfActive overloads check whether a
 * module is active for the store resolved by CoreHelper and run one of two delegates. IfInstalled
 * checks installation only, with no store involved. IsLicensed walks the loaded license GUIDs and
 * accepts the first license that names the module, its product version and the store's host name.
 */
using Nop.Core;
using Nop.Core.Infrastructure;
using TelroTor.Nop.Core.Extension;
using TelroTor.Nop.Core.Helpers;
using TelroTor.Nop.Core.Services.External;
using System;
using System.Linq;
using System.Runtime.CompilerServices;

namespace TelroTor.Nop.Core
{
    public static class ModuleMetaHelper
    {

        /// <summary>
        /// Execute code if module is activated
        /// </summary>
        /// <param name="moduleName"></param>
        /// <param name="action"></param>
        /// <param name="actionElse"></param>
        public static void IfActive(string moduleName,Action action,Action actionElse=null)
        {
            // Activation is decided per store, so the current store is looked up on every call
            // rather than cached.
            var store = CoreHelper.GetCurrentStore();
            if (ModuleMetaLoader.IsModuleActive(moduleName,store.Id))
            {
                action?.Invoke();
            }
            else
            {
                actionElse?.Invoke();
            }
        }

        /// <summary>
        /// Execute code if module is activated
        /// </summary>
        /// <param name="moduleName"></param>
        /// <param name="action"></param>
        /// <param name="actionElse"></param>
        public static T IfActive<T>(string moduleName, Func<T> action, Func<T> actionElse = null)
        {
            var store = CoreHelper.GetCurrentStore();
            if (ModuleMetaLoader.IsModuleActive(moduleName, store.Id))
            {
               // A missing delegate on the chosen branch yields default(T), for example null for
               // reference types or 0 for int, instead of throwing.
               return action!=null? action.Invoke():default(T);
            }
            else
            {
                return actionElse != null ? actionElse.Invoke() : default(T);
            }
        }



        /// <summary>
        /// Execute code if module is installed
        /// </summary>
        /// <param name="moduleName"></param>
        /// <param name="action"></param>
        public static void IfInstalled(string moduleName, Action action)
        {
            // There is no else branch here, so nothing runs when the module is not installed.
            if (ModuleMetaLoader.IsModuleInstalled(moduleName))
            {
                action?.Invoke();
            }
           
        }


        /// <summary>
        /// Is this module licensed to this site instance
        /// </summary>
        /// <param name="moduleMeta"></param>
        /// <param name="storeScope"></param>
        /// <param name="storeContext"></param>
        /// <returns></returns>
        public static bool IsLicensed(this IModuleMeta moduleMeta,int storeScope=0,IStoreContext storeContext=null)
        {
            // Both parameters are optional. A null context is resolved from the engine, and a
            // storeScope of 0 means the current store.
            storeContext = storeContext ?? EngineContext.Current.Resolve<IStoreContext>();

            if (storeScope == 0)
            {
                storeScope = storeContext.GetCurrentStore().Id;
            }

            var storeService = EngineContext.Current.Resolve<global::Nop.Services.Stores.IStoreService>();

            // The store's configured URL, not the request host, is reduced to a host name. That
            // host name must equal the license's IssuedTo exactly.
            var url = storeService.GetStoreByIdAsync(storeScope).Result.Url;

            var hostName = CoreHelper.GetHostName(url);



            // All three conditions must hold on the same license: the "module" restriction
            // contains the formatted module name, the "version" restriction contains the product
            // version, and the holder matches the host. If no license qualifies, the result is
            // false.
            foreach(var license in LicenseLoaderTask.LicenseGuids)
            {
                var shellLicense = TelroTor.Shell.ShellManager.GetLicense(license, "TelroTor.Nop");



                if (shellLicense.Restrictions.ContainsKey("module") && shellLicense.Restrictions["module"].Contains(moduleMeta.ModuleNameFormatted) &&
                    shellLicense.Restrictions.ContainsKey("version") && shellLicense.Restrictions["version"].Contains(moduleMeta.GetProductVersion()) &&
                    shellLicense.IssuedTo==hostName
                    )
                {
                    return true;
                }

                
            }


            return false;
        }

    }
}
