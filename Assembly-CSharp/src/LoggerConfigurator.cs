/*
 * Sets up logging once per process. The log-server handler is always registered, and
 * Application.version then decides whether a Unity console handler is added and which classes log.
 * Versions containing DEV2, DEV or STAGE, or ending in four digits whose last is 5 or 3, get
 * console output plus the AddClasses set. Versions ending in such a 7, and all others, enable only
 * a Store class. The other methods enable the AddClasses set on demand, add classes by type name,
 * and pass user and Game Center identity to the server handler.
 */
using System.Collections.Generic;
using SimpleLogger;
using UnityClient.Store.IAP.Classes;
using UnityClient.UnityLogger;
using UnityEngine;
using System.Text.RegularExpressions;
using QuaneRel.Heroes.Mediators;
using System;
using QuaneRel.Socials;
using Connection.UI;

public static class LoggerConfigurator
{
    private static readonly LogServerHandler _logServerHandler = new LogServerHandler();

    private const string logServerHost = "https://graylog.gamelogs.example:443/gelf";

    private static bool _configured = false;

    public static void ConfigureLogger()
    {
        // Later calls return here, so handlers are never registered twice.
        if (_configured)
        {
            return;
        }

        _configured = true;

        var version = Application.version;

        LoggerHandlerManager.AddHandler(_logServerHandler.Configure(logServerHost));

        if (version.Contains("DEV2"))
        {
            LoggerHandlerManager.AddHandler(new UnityConsoleHandler());
            AddClasses();
        }
        else if (version.Contains("DEV"))
        {
            LoggerHandlerManager.AddHandler(new UnityConsoleHandler());
            AddClasses();
        }
        else if (version.Contains("STAGE"))
        {
            LoggerHandlerManager.AddHandler(new UnityConsoleHandler());
            AddClasses();
        }
        else if (Regex.IsMatch(version, @"[0-9]{3}7$"))
        {
            Logger.Configurator.AddClass<UnityClient.Store.IAP.Classes.Store>(string.Empty);
        }
        else if (Regex.IsMatch(version, @"[0-9]{3}5$"))
        {
            LoggerHandlerManager.AddHandler(new UnityConsoleHandler());
            AddClasses();
        }
        else if (Regex.IsMatch(version, @"[0-9]{3}3$"))
        {
            LoggerHandlerManager.AddHandler(new UnityConsoleHandler());
            AddClasses();
        }
        else
        {
            Logger.Configurator.AddClass<Store>(string.Empty);
        }
    }

    private static void AddClasses()
    {
        Logger.Configurator.AddClass<AudioManager>(string.Empty)
            .AddClass<ExtraBlockContext>(string.Empty)
            .AddClass<GooglePlayGamesController>(string.Empty)
            .AddClass<SocialPlatformUserController>(string.Empty)
            .AddClass<AbstractHeroMediator>(string.Empty)
            .AddClass<NetworkManager>(string.Empty);
    }

    public static void ActivateLogs()
    {
        AddClasses();
    }

    public static void LoadClasses(List<string> classNames)
    {

        foreach (string className in classNames)
        {
            // Type.GetType needs an assembly-qualified name for types outside the calling assembly
            // and mscorlib.
            Type type = Type.GetType(className);
            Logger.Configurator.AddClass(type, string.Empty);
        }
 
    }

    public static void SetGameCenterId(string gcId)
    {
        _logServerHandler.SetGameCenterId(gcId);
    }

    public static void SetUserInfo(int userId, string username, long facebookId)
    {
        _logServerHandler.SetUserInfo(userId, username, facebookId);
    }
}
