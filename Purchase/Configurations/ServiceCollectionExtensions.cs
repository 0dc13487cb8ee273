/*
 * Registers the purchase service's infrastructure: a MassTransit bus on RabbitMQ that delivers
 * payment messages to PaymentConsumer, and JWT bearer authentication for incoming requests. Both
 * read their settings from configuration only when the container builds them, not when these
 * methods run, so the "RabbitMq" and "JWT" sections need only exist by the time the bus starts or
 * the first token is checked.
 */
using System.Text;
using MassTransit;
using Microsoft.AspNetCore.Authentication.JwtBearer;
using Microsoft.Extensions.Options;
using Microsoft.IdentityModel.Tokens;
using Mivivia.Market.Purchase.Consumers;

namespace Mivivia.Market.Purchase.Configurations;

public static class ServiceCollectionExtensions
{
    /// <summary>
    /// MassTransit over RabbitMQ with PaymentConsumer on its own endpoint; the broker comes from "RabbitMq".
    /// </summary>
    public static IServiceCollection AddRabbitMq(this IServiceCollection services)
    {
        // Binding is lazy: the section is read when IOptions<RabbitMqConfig> is first resolved
        // inside the bus factory below, and a missing section leaves the properties null rather
        // than failing here.
        services.AddOptions<RabbitMqConfig>().BindConfiguration("RabbitMq");

        return services.AddMassTransit(bus =>
        {
            bus.AddConsumer<PaymentConsumer>();

            bus.UsingRabbitMq((context, rabbit) =>
            {
                // Resolved from the bus's own context, so the bound settings are read when the bus
                // is built.
                var config = context.GetRequiredService<IOptions<RabbitMqConfig>>().Value;

                rabbit.Host(config.Host, config.VirtualHost, host =>
                {
                    host.Username(config.UserName);
                    host.Password(config.Password);
                });

                // Gives each registered consumer a receive endpoint, which is how PaymentConsumer
                // gets a queue without one being named here.
                rabbit.ConfigureEndpoints(context);
            });
        });
    }

    /// <summary>
    /// JWT bearer as the default scheme: signature, issuer, audience and lifetime are checked with the "JWT" settings.
    /// </summary>
    public static IServiceCollection AddJwt(this IServiceCollection services)
    {
        // Sets JWT bearer as the default scheme, so requests are authenticated with it unless an
        // endpoint names another; AddJwtBearer adds it with empty options that the block below
        // fills.
        services.AddAuthentication(JwtBearerDefaults.AuthenticationScheme).AddJwtBearer();

        // Named options for the bearer scheme, built with IConfiguration from the container; a
        // missing "JWT:Key" makes GetBytes throw when these options are first built, not at
        // startup.
        services.AddOptions<JwtBearerOptions>(JwtBearerDefaults.AuthenticationScheme)
            .Configure<IConfiguration>((options, configuration) =>
                options.TokenValidationParameters = new TokenValidationParameters
                {
                    ValidateIssuerSigningKey = true,
                    IssuerSigningKey = new SymmetricSecurityKey(Encoding.UTF8.GetBytes(configuration["JWT:Key"]!)),
                    ValidateIssuer = true,
                    ValidIssuer = configuration["JWT:Issuer"],
                    ValidateAudience = true,
                    ValidAudience = configuration["JWT:Audience"],
                    ValidateLifetime = true,
                });

        return services;
    }
}
