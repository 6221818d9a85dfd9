/*
 * Registers the module's services with the container with scoped lifetime. Its workflow message
 * service and token provider are registered under nopCommerce's own interfaces, alongside the
 * module's template service.
 */
using System;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Nop.Core.Infrastructure;
using Nop.Services.Messages;
using TelroTor.Nop.EmailTemplates.Modules.EmailTemplates.Services;

// ReSharper disable once CheckNamespace
namespace TelroTor.Nop.EmailTemplates.Modules.EmailTemplates;

/// <inheritdoc />
public class NopStartup: INopStartup
{
    public void ConfigureServices(IServiceCollection services, IConfiguration configuration)
    {
        services.AddScoped<IWorkflowMessageService, RoastedEmailTemplateWorkflowMessageService>();
        services.AddScoped<IMessageTokenProvider, RoastedCustomTokenProvider>();
        services.AddScoped<IRoastedEmailTemplateService, RoastedEmailTemplateService>();
    }

    public void Configure(IApplicationBuilder application)
    {
       
    }
    /// <summary>
    /// With int.MaxValue this startup is ordered last, so its registrations follow the core ones
    /// and win when a single service is resolved.
    /// </summary>
    public int Order { get; } = Int32.MaxValue;
}
