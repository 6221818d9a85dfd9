// The example host: does nopCommerce's part for the two TelroTor plugins on the stand-in in stubs/Nop, and no more.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Messages;
using Nop.Core.Domain.Stores;
using Nop.Core.Infrastructure;
using Nop.Services.Common;
using Nop.Services.Customers;
using Nop.Services.Events;
using Nop.Services.Messages;
using Nop.Services.Plugins;
using Nop.Services.Stores;
using Nop.Web.Framework.Infrastructure.Extensions;
using Nop.Web.Framework.Mvc.Routing;

// The content root is the output folder, not the working directory.
var builder = WebApplication.CreateBuilder(new WebApplicationOptions { Args = args, ContentRootPath = AppContext.BaseDirectory });
// An "urls" setting, for example from the command line, replaces the default loopback address.
var url = builder.Configuration["urls"] ?? "http://127.0.0.1:5080";
builder.WebHost.UseUrls(url);
// Scope validation is off because the setup below and EngineContext resolve services from
// app.Services, the root provider.
builder.Host.UseDefaultServiceProvider(options => options.ValidateScopes = false);

// Only these two assemblies are scanned for startups, tasks, route providers, consumers and MVC
// parts.
var pluginAssemblies = new[] { Assembly.Load("TelroTor.Nop.Core"), Assembly.Load("TelroTor.Nop.EmailTemplates") };
var pluginTypes = pluginAssemblies.SelectMany(x => x.GetTypes()).Where(x => x.IsClass && !x.IsAbstract).ToList();
// Each call creates new objects through parameterless constructors, so the startups are kept in a
// list and the same instances are used again in the Configure loop.
List<T> Create<T>() => pluginTypes.Where(x => typeof(T).IsAssignableFrom(x)).Select(x => (T)Activator.CreateInstance(x)).ToList();

builder.Services.AddNopStandIn();
var startups = Create<INopStartup>().OrderBy(x => x.Order).ToList();
foreach (var startup in startups)
{
    startup.ConfigureServices(builder.Services, builder.Configuration);
}

var mvc = builder.Services.AddControllersWithViews().AddRazorRuntimeCompilation();
// Adding each assembly as an application part lets MVC find the plugins' controllers and view
// components.
foreach (var assembly in pluginAssemblies)
{
    mvc.AddApplicationPart(assembly);
}

foreach (var consumer in pluginTypes)
{
    // Each closed IConsumer<T> that a class implements gets its own scoped registration, so one
    // class handling two event types is registered twice.
    foreach (var type in consumer.GetInterfaces().Where(x => x.IsGenericType && x.GetGenericTypeDefinition() == typeof(IConsumer<>)))
    {
        builder.Services.AddScoped(type, consumer);
    }
}

var app = builder.Build();
// Must be set before anything resolves through EngineContext, for example ModuleMetaLoader and the
// startup tasks below.
EngineContext.Current.ServiceProvider = app.Services;

// Host data, then both plugins installed on this fresh store, as nopCommerce's installation does.
var storeService = app.Services.GetRequiredService<IStoreService>();
await storeService.InsertStoreAsync(new Store { Name = "Example store", Url = url + "/", Hosts = new Uri(url).Authority });
var admin = new Customer { Email = "admin@shop.example" };
await app.Services.GetRequiredService<ICustomerService>().InsertCustomerAsync(admin);
// The first name is stored as a generic attribute, not on the Customer entity.
await app.Services.GetRequiredService<IGenericAttributeService>().SaveAttributeAsync(admin, NopCustomerDefaults.FirstNameAttribute, "Ada");
var emailAccount = new EmailAccount { Email = "shop@shop.example", DisplayName = "Example store" };
await app.Services.GetRequiredService<IEmailAccountService>().InsertEmailAccountAsync(emailAccount);
// HomeController.Send reads this id to pick the sending account.
app.Services.GetRequiredService<EmailAccountSettings>().DefaultEmailAccountId = emailAccount.Id;
var messageTemplateService = app.Services.GetRequiredService<IMessageTemplateService>();
await messageTemplateService.InsertMessageTemplateAsync(new MessageTemplate { Name = "Customer.WelcomeMessage", Subject = "Welcome to %Store.Name%", Body = "<p>Hello %Customer.FullName%, welcome to <a href=\"%Store.URL%\">%Store.Name%</a>.</p>", EmailAccountId = emailAccount.Id });
await messageTemplateService.InsertMessageTemplateAsync(new MessageTemplate { Name = "Customer.EmailValidationMessage", Subject = "%Store.Name%. Email validation", Body = "<p>%Customer.Email%, please confirm your e-mail address.</p>", EmailAccountId = emailAccount.Id });
await messageTemplateService.InsertMessageTemplateAsync(new MessageTemplate { Name = "Customer.PasswordRecovery", Subject = "%Store.Name%. Password recovery", Body = "<p>%Customer.FullName%, to change your password follow the link sent by %Store.Email%.</p>", EmailAccountId = emailAccount.Id });

// Every descriptor is installed whatever its current state, and then marked as installed.
foreach (var descriptor in await app.Services.GetRequiredService<IPluginService>().GetPluginDescriptorsAsync<IPlugin>(LoadPluginsMode.All))
{
    await descriptor.Instance<IPlugin>().InstallAsync();
    descriptor.Installed = true;
}

// Startup tasks run in ascending Order only after the plugins are installed.
foreach (var task in Create<IStartupTask>().OrderBy(x => x.Order))
{
    await task.ExecuteAsync();
}

foreach (var startup in startups)
{
    startup.Configure(app);
}

app.UseRouting();
// Providers with a higher Priority register their routes first.
foreach (var routeProvider in Create<IRouteProvider>().OrderByDescending(x => x.Priority))
{
    routeProvider.RegisterRoutes(app);
}

// The area route is mapped before the default route.
app.MapControllerRoute("areaRoute", "{area:exists}/{controller=Home}/{action=Index}/{id?}");
app.MapControllerRoute("default", "{controller=Home}/{action=Index}/{id?}");
app.Run();

/// <summary>
/// Named so that tests can start this host.
/// </summary>
public partial class Program
{
}
