/*
 * Builds and runs the web API host. It binds JWT, CORS, storage and mail settings from
 * configuration, registers two JWT bearer schemes with role-based policies, two SQL Server
 * DbContexts and the application's scoped services, then assembles the request pipeline. Several
 * settings are read twice: once as local objects captured by registration code, and once through
 * the options system for injection. The pipeline runs Swagger, the static image files, routing,
 * CORS, HTTPS redirection, authentication, authorization and controllers, in that order.
 */
using System.Security.Claims;
using System.Text;
using api.Data;
using api.Interfaces;
using api.Mappers;
using api.Models;
using api.Repositories;
using api.Seeders;
using api.Services;
using api.Settings;
using Biwen.EFCore.UseRowNumberForPaging;
using Microsoft.AspNetCore.Authentication.JwtBearer;
using Microsoft.EntityFrameworkCore;
using Microsoft.IdentityModel.Tokens;
using Microsoft.OpenApi.Models;

class Program
{
    static void Main(string[] args)
    {
        var builder = WebApplication.CreateBuilder(args);
        // Bind JWT Settings
        var jwtSettings = builder.Configuration.GetSection("Jwt").Get<JwtSettings>();

        // Registers the same Jwt section as IOptions<JwtSettings> for injection; the local
        // jwtSettings copy serves only the validation parameters below.
        builder.Services.Configure<JwtSettings>(builder.Configuration.GetSection("Jwt"));

        // No default scheme is named, so each policy below lists the scheme or schemes that must
        // authenticate its requests.
        builder.Services.AddAuthentication()
            .AddJwtBearer("Customer", options =>
            {
                // Customer tokens must match this issuer and audience, be unexpired, and be signed
                // with the Customer key encoded as UTF-8; a missing Jwt section makes the !
                // dereference throw.
                options.TokenValidationParameters = new TokenValidationParameters
                {
                    ValidateIssuer = true,
                    ValidateAudience = true,
                    ValidateLifetime = true,
                    ValidateIssuerSigningKey = true,
                    ValidIssuer = jwtSettings?.Customer.Issuer,
                    ValidAudience = jwtSettings?.Customer.Audience,
                    IssuerSigningKey = new SymmetricSecurityKey(Encoding.UTF8.GetBytes(jwtSettings!.Customer.Key)),
                };
            })
            .AddJwtBearer("Admin", options =>
            {
                // Validated like the Customer scheme but against the Admin issuer, audience and
                // key, so only tokens built with the Admin values pass here.
                options.TokenValidationParameters = new TokenValidationParameters
                {
                    ValidateIssuer = true,
                    ValidateAudience = true,
                    ValidateLifetime = true,
                    ValidateIssuerSigningKey = true,
                    ValidIssuer = jwtSettings?.Admin.Issuer,
                    ValidAudience = jwtSettings?.Admin.Audience,
                    IssuerSigningKey = new SymmetricSecurityKey(Encoding.UTF8.GetBytes(jwtSettings!.Admin.Key)),
                };
            });

        builder.Services.AddAuthorizationBuilder()
            .AddPolicy("CustomerOnly", policy =>
            {
                policy.RequireRole("Customer").AddAuthenticationSchemes("Customer");
            })
            .AddPolicy("AdminOnly", policy =>
            {
                policy.RequireRole("Admin").AddAuthenticationSchemes("Admin");
            })
            .AddPolicy("GuestOrCustomer", policy =>
            {
                // Guest-role tokens are authenticated through the Customer scheme, so they must
                // carry the Customer issuer, audience and signing key.
                policy.RequireRole("Guest", "Customer").AddAuthenticationSchemes("Customer");
            })
            .AddPolicy("CustomerOrAdmin", policy =>
            {
                // Both schemes are tried and their identities combined, so a valid token from
                // either one passes when it holds a matching role.
                policy.RequireRole("Customer", "Admin").AddAuthenticationSchemes("Customer", "Admin");
            })
            .AddPolicy("Anonymous", policy =>
            {
                // The assertion always succeeds and no scheme is listed, so this policy admits
                // every request, signed in or not.
                policy.RequireAssertion(_ => true);
            });
            var corsSettings = builder.Configuration.GetSection("Cors").Get<CorsSettings>();
            // storageSettings is kept for the static-file setup after Build; the Configure call
            // registers the same section for injection.
            var storageSettings = builder.Configuration.GetSection("Storage").Get<StorageSettings>();
            builder.Services.Configure<StorageSettings>(builder.Configuration.GetSection("Storage"));
            
            builder.Services.AddCors(options =>
            {
                options.AddPolicy(corsSettings!.PolicyName, policy =>
                {
                    // AllowedOrigins applies only when AllowAnyOrigin is false. The CORS policy
                    // builder rejects AllowAnyOrigin combined with AllowCredentials, because
                    // credentials cannot go with a wildcard origin.
                    if (corsSettings.AllowAnyOrigin)
                    {
                        policy.AllowAnyOrigin();
                    }
                    else
                    {
                        policy.WithOrigins(corsSettings.AllowedOrigins);
                    }
                    if (corsSettings.AllowAnyHeader)
                    {
                        policy.AllowAnyHeader();
                    }
                    if (corsSettings.AllowAnyMethod)
                    {
                        policy.AllowAnyMethod();
                    }
                    if (corsSettings.AllowCredentials)
                    {
                        policy.AllowCredentials();
                    }
                });
            });
        // Add services to the container.

        builder.Services.AddControllers();
        // Learn more about configuring OpenAPI at https://aka.ms/aspnet/openapi
        builder.Services.AddEndpointsApiExplorer();
        builder.Services.AddSwaggerGen(options => {
            // Declared as an API key in the Authorization header, so Swagger UI sends the typed
            // text unchanged and the user must include the Bearer prefix.
            options.AddSecurityDefinition("Bearer", new OpenApiSecurityScheme
            {
                In = ParameterLocation.Header,
                Description = "Enter JWT token like: Bearer {your token}",
                Name = "Authorization",
                Type = SecuritySchemeType.ApiKey,
                Scheme = "Bearer"
            });
            // Applies the scheme to every operation in the document, so Swagger UI attaches the
            // header to all calls once authorized.
            options.AddSecurityRequirement(new OpenApiSecurityRequirement
            {
                {
                    new OpenApiSecurityScheme
                    {
                        Reference = new OpenApiReference
                        {
                            Type = ReferenceType.SecurityScheme,
                            Id = "Bearer"
                        }
                    },
                    Array.Empty<string>() // Required scopes (empty for JWT)
                }
            });
        });
        builder.Services.Configure<MailSettings>(builder.Configuration.GetSection("MailSettings"));
        builder.Services.AddTransient<IMailingService, MailingService>();
        // Scoped lifetimes for both the context and its options give one AppDbContext per request,
        // shared by every scoped repository resolved in that request.
        builder.Services.AddDbContext<AppDbContext>(options =>
            options.UseSqlServer(
                builder.Configuration.GetConnectionString("DefaultConnection"),
                sqlOptions =>
                {
                    // Paging is translated with ROW_NUMBER instead of OFFSET/FETCH, and level 120
                    // limits generated SQL to what that compatibility level supports.
                    sqlOptions.UseRowNumberForPaging();
                    sqlOptions.UseCompatibilityLevel(120);
                }),
            ServiceLifetime.Scoped,
            optionsLifetime: ServiceLifetime.Scoped
        );
        // The second context uses OuterConnection with default SQL Server options and neither of
        // the overrides above.
        builder.Services.AddDbContext<OuterDbContext>(options =>
            options.UseSqlServer(
                builder.Configuration.GetConnectionString("OuterConnection")
            ),
            ServiceLifetime.Scoped,
            optionsLifetime: ServiceLifetime.Scoped);

        builder.Services.AddMemoryCache();
        builder.Services.AddScoped<IAuthRepository, AuthRepository>();
        builder.Services.AddScoped<IOpersRepository, OpersRepository>();
        builder.Services.AddScoped<IItemsRepository, ItemsRepository>();
        builder.Services.AddScoped<IStorsRepository, StorsRepository>();
        builder.Services.AddScoped<IClientsRepository, ClientsRepository>();
        builder.Services.AddScoped<IUserService, UserService>();
        builder.Services.AddScoped< IKindsRepository, KindsRepository>();
        builder.Services.AddScoped<IGroupsRepository, GroupsRepository>();
        builder.Services.AddScoped<ICartsRepository, CartsRepository>();
        builder.Services.AddScoped<IWishlistsRepository, WishlistsRepository>();
        builder.Services.AddScoped<IImagesService, ImagesService>();
        builder.Services.AddScoped<ISettingsRepository, SettingsRepository>();
        builder.Services.AddScoped<IKindsService, KindsService>();
        builder.Services.AddScoped<IGroupsService, GroupsService>();
        builder.Services.AddScoped<IItemPriceService, ItemPriceService>();
        builder.Services.AddScoped<IItemDiscountService, ItemDiscountService>();
        builder.Services.AddScoped<IItemMapper, ItemMapper>();
        builder.Services.AddScoped<IReceiptCoreService, ReceiptCoreService>();
        builder.Services.AddScoped<IReceiptService, ReceiptService>();
        builder.Services.AddScoped<IOptionsRepository, OptionsRepository>();
        builder.Services.AddScoped<ISizesRepository, SizesRepository>();
        builder.Services.AddScoped<IColorsRepository, ColorsRepository>();
        builder.Services.AddScoped<IPropertiesRepository, PropertiesRepository>();
        builder.Services.AddScoped<IPropertiesOptionsRepository, PropertiesOptionsRepository>();
        builder.Services.AddScoped<IItemsPropertiesValuesRepository, ItemsPropertiesValuesRepository>();
        builder.Services.AddScoped<ICartMapper, CartMapper>();
        builder.Services.AddScoped<IGroupsDetailsRepository, GroupsDetailsRepository>();
        builder.Services.AddScoped<IKindsDetailsRepository, KindsDetailsRepository>();
        // Registered as a typed HTTP client, so PaymentService receives a factory-managed
        // HttpClient and is created per resolution.
        builder.Services.AddHttpClient<IPaymentService, PaymentService>();
        builder.Services.AddScoped<IPaymentSettingsRepository, PaymentSettingsRepository>();
        builder.Services.AddScoped<IAccountReportRepository, AccountReportRepository>();
        builder.Services.AddScoped<ILinkedServerRepository, LinkedServerRepository>();
        builder.Services.AddScoped<ISqlJobRepository, SqlJobRepository>();
        builder.Services.AddScoped<IApiPassService, ApiPassService>();
        builder.Services.AddScoped<ISettingService, SettingService>();
        builder.Services.AddScoped<ILocationRepository, LocationRepository>();
        builder.Services.AddScoped<IAddressRepository, AddressRepository>();
        builder.Services.AddScoped<ISMSService, SMSService>();
        builder.Services.AddScoped<IShippingPricesRepository, ShippingPricesRepository>();
        builder.Services.AddScoped<ConnectionInfoManager>();
        builder.Services.AddScoped<IBankRepository, BankRepository>();
       builder.Services.AddScoped<ISMSSettingsRepository, SMSSettingsRepository>();
    builder.Services.AddScoped<IBankPaymentMethodRepository, BankPaymentMethodRepository>();
        builder.Services.AddScoped<IPriceClassesRepository, PriceClassesRepository>();
        builder.Services.AddScoped<IPaymentOptionsRepository, PaymentOptionsRepository>();
        builder.Services.AddScoped<IItemsService, ItemsService>();
        builder.Services.AddScoped<ITawlaRepository, TawlaRepository>();
        builder.Services.AddScoped<IHallRepository, HallRepository>();
        builder.Services.AddScoped<api.Helpers.UrlHelper>();
        builder.Services.AddScoped<SettingsSeeder>();
        builder.Services.AddScoped<JwtService>();
        builder.Services.AddHttpContextAccessor(); 
        builder.Services.AddScoped<IUserContext, UserContext>();
        var app = builder.Build();

        // Configure the HTTP request pipeline.

        app.UseSwagger();
        // The OpenAPI JSON is always served; the UI is added only when ShowSwaggerUI is true, and
        // a missing key reads as false.
        if (builder.Configuration.GetValue<bool>("ShowSwaggerUI")) app.UseSwaggerUI();
        // Serve static files from the configured images directory
        {
            var imagesPath = storageSettings?.ImagesStoragePath;

            // Ensure the path is absolute or relative to the content root
            if (!string.IsNullOrWhiteSpace(imagesPath))
            {
                // A relative setting resolves against the content root, so uploads becomes
                // <content root>/uploads; a rooted path is used unchanged.
                var physicalPath = Path.IsPathRooted(imagesPath)
                    ? imagesPath
                    : Path.Combine(builder.Environment.ContentRootPath, imagesPath);

                // Checked once at startup: if the folder is absent, /images stays unmapped for the
                // whole run.
                if (Directory.Exists(physicalPath))
                {
                    app.UseStaticFiles(new StaticFileOptions
                    {
                        FileProvider = new Microsoft.Extensions.FileProviders.PhysicalFileProvider(physicalPath),
                        RequestPath = "/images"
                    });
                }
            }
        }
        // CORS sits between routing and authentication so preflight requests get their CORS answer
        // before any token check.
        app.UseRouting();
        // A missing Cors section makes this dereference throw at startup.
        app.UseCors(corsSettings!.PolicyName);
        app.UseHttpsRedirection();

        // Authentication must come before authorization so policies see the user built from the
        // token.
        app.UseAuthentication();
        app.UseAuthorization();
    
        app.MapControllers();
        app.Run();
    }
}
