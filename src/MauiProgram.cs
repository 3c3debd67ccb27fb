using System.Text;

using CommunityToolkit.Maui;
using DalviLin.Helpers;
using Microsoft.Extensions.Logging;
using Plugin.MauiMTAdmob;

namespace DalviLin;

public static class MauiProgram
{
	public static MauiApp CreateMauiApp()
	{
        // Importing a Nuget that Targets .NetStandard2.0 into a MAUI project (targets net7.0) causes this exception.  This line fixes it.
        Encoding.RegisterProvider(new CustomIso2022CnEncodingProvider());

        var builder = MauiApp.CreateBuilder();

		// UseMauiApp registers App, whose constructor then runs the service setup and page choice.
		builder
			.UseMauiApp<App>()
            .UseMauiMTAdmob()
            .UseMauiCommunityToolkit()
			.ConfigureFonts(fonts => {
                // Headline fonts
                fonts.AddFont("helveticaeueltpromd.otf", "MainHeadlineFont");
                // The alias strings are the FontFamily names XAML uses; renaming one breaks every
                // style that refers to it.
                fonts.AddFont("helveticaeueltpromdlt.otf", "MainHeadlineFontItalic");

                fonts.AddFont("courbd.ttf", "RegularHeadlineFont");
                fonts.AddFont("courbi.ttf", "RegularHeadlineFontItalic");
                });

        return builder.Build();
	}
}
