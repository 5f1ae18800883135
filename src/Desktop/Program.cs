/*
 * Starts the web host inside Electron. Services are registered first: the database context, the
 * transfer services and the controllers. The configure step then records the hosting environment,
 * applies pending migrations, maps the controllers and, only when running under Electron, opens
 * the window.
 */
using Desktop.Electron;
using Desktop.Storage;
using Desktop.Utilities.Logging;
using ElectronNET.API;
using Microsoft.EntityFrameworkCore;
using Serilog;
using System.Text;

// ZIP entry names and the reference-list files use code pages (866, 1251).
Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);

Host.CreateDefaultBuilder(args)
    .UseContentRoot(AppContext.BaseDirectory)
    .UseSerilog((context, configuration) => configuration.ReadFrom.Configuration(context.Configuration))
    .ConfigureWebHostDefaults(webBuilder =>
    {
        webBuilder.UseElectron(args);
        webBuilder.UseWebRoot("wwwroot");
        webBuilder.ConfigureServices((context, services) =>
        {
            // Set while services are registered, before any request, so
            // LoggingManager.IsModuleLogged reads the LoggedModules flags from here on.
            LoggingManager.Configuration = context.Configuration;
            services.AddDbContext<StorageContext>();
            services.AddScoped<Desktop.Transfer.ImportDictionaries>();
            services.AddScoped<Desktop.Transfer.ImportNotice>();
            services.AddScoped<Desktop.Transfer.ExportNotice>();
            services.AddScoped<Desktop.Transfer.ExportNoticeApproved>();
            // The DTOs' plain reference types are optional on input, as the front end sends them.
            services.AddControllers(options => options.SuppressImplicitRequiredAttributeForNonNullableReferenceTypes = true);
        });
        webBuilder.Configure((context, app) =>
        {
            ElectronWindow.WebEnv = context.HostingEnvironment;

            using (var scope = app.ApplicationServices.CreateScope())
            {
                // Migrate runs before routing is set up, so the schema, AddCustomers included,
                // exists before any controller uses StorageContext. Disposing the scope releases
                // that context.
                scope.ServiceProvider.GetRequiredService<StorageContext>().Database.Migrate();
            }

            app.UseRouting();
            app.UseEndpoints(endpoints => endpoints.MapControllers());

            if (HybridSupport.IsElectronActive)
            {
                // Not awaited, so the configure step returns and the host starts while the window
                // opens.
                Task.Run(async () => await Electron.WindowManager.CreateWindowAsync());
            }
        });
    })
    .Build()
    .Run();
