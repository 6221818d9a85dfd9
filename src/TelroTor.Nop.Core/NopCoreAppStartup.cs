/*
 * Registers Razor setup for the TelroTor assemblies. A view location expander is added to the
 * Razor view engine, and runtime compilation gets one composite file provider built from the
 * embedded resources of every loaded assembly whose full name contains "TelroTor.Nop".
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Mvc.Razor;
using Microsoft.AspNetCore.Mvc.Razor.RuntimeCompilation;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.FileProviders;
using Nop.Core.Infrastructure;
using System;
using System.Linq;

namespace TelroTor.Nop
{
    public class NopCoreAppStartup :INopStartup
    {
       


        public void ConfigureServices(IServiceCollection services, IConfiguration configuration)
        {

            // The assembly list is captured once, when services are configured. Assemblies loaded
            // later are not searched for embedded views.
            var asms = AppDomain.CurrentDomain.GetAssemblies().Where(x => x.FullName.Contains("TelroTor.Nop")).ToList();

            services.Configure<RazorViewEngineOptions>(options =>
            {

                options.ViewLocationExpanders.Add(new NopViewLocationExpander());

                
            });

            services.Configure<MvcRazorRuntimeCompilationOptions>(options =>
            {
                

                // One embedded provider is created per matching assembly. They are wrapped into a
                // single composite provider, so lookups search each of them.
                var providers = new IFileProvider[asms.Count];

                for(int i = 0; i < providers.Length;i++)
                {
                    providers[i] = new EmbeddedFileProvider(asms[i]);
                }

                options.FileProviders.Add(new CompositeFileProvider(providers));

            });
        }

        public void Configure(IApplicationBuilder application)
        {
        }

        /// <summary>
        /// int.MaxValue sorts this startup after any startup with a lower Order value.
        /// </summary>
        public int Order => int.MaxValue;
    }
}
