/*
 * Builds and runs the web host. It layers the configuration sources first, then registers
 * controllers with a global exception filter, the purchase and product services, AutoMapper, the
 * outbound client service with its base-URL options, the data context, RabbitMQ and JWT. Once the
 * app is built, it awaits database initialization, adds the authentication and authorization
 * middleware, maps the controllers and serves requests.
 */
using Microsoft.AspNetCore.Authentication.JwtBearer;
using Microsoft.EntityFrameworkCore;
using Microsoft.IdentityModel.Tokens;
using Mivivia.Market.Market.Services;
using Mivivia.Market.Purchase.Consumers;
using Mivivia.Market.Purchase.Configurations;
using Mivivia.Market.Purchase.Data;
using Mivivia.Market.Purchase.Filters;
using Mivivia.Market.Purchase.Services;

internal class Program
{
    private static async Task Main(string[] args)
    {
        var builder = WebApplication.CreateBuilder(args);

        ConfigurationManager configuration = builder.Configuration;

        // Environment variables are added again below and then have the last word.
        configuration.AddEnvironmentVariables()
                    .AddUserSecrets<Program>();

        configuration.AddEnvironmentVariables();

        // Add services to the container.

        builder.Services.AddControllers(options => 
        options.Filters.Add<GlobalExceptionFilter>());

        builder.Services.AddScoped<IPurchaseService, PurchaseService>();

        builder.Services.AddScoped<IProductService, ProductService>();

        // Registers AutoMapper profiles from every loaded assembly.
        builder.Services.AddAutoMapper(AppDomain.CurrentDomain.GetAssemblies());

        builder.Services.AddScoped<ExternalClientService>();

        var baseUrlConfig = configuration.GetSection("BaseUrl");

        // Binds the keys of the BaseUrl section to ExternalServiceBaseUrlConfig properties by
        // name; a key with no matching property is ignored, and a missing key leaves its property
        // unset.
        builder.Services.Configure<ExternalServiceBaseUrlConfig>(baseUrlConfig);

        // Scoped, so each request gets one DataContext instance, shared by every service resolved
        // within that request.
        builder.Services.AddScoped<DataContext>();

        builder.Services.AddRabbitMq();

        builder.Services.AddJwt();

        builder.Services.AddEndpointsApiExplorer();

        builder.Services.AddSwaggerGen();

        builder.Services.AddScoped<DataContextInitializer>();

        builder.Services.AddOptions<RabbitMqConfig>();

        // Service registrations are fixed from here on, and the calls below add middleware in the
        // order it runs.
        var app = builder.Build();

        // Configure the HTTP request pipeline.
        if (app.Environment.IsDevelopment())
        {
            // The Swagger document and UI endpoints exist only when the app runs in Development.
            app.UseSwagger();
            app.UseSwaggerUI();
        }

        // Migrations run before the app starts taking requests.
        await app.InitializeDatabaseAsync();

        // Must come before UseAuthorization.
        app.UseAuthentication();

        app.UseAuthorization();

        app.MapControllers();

        app.Run();
    }
}
