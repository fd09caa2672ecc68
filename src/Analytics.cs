/*
 * Builds analytics events fluently and sends each to both Firebase Analytics and AppMetrica.
 * AnalyticsParameter holds a name, a boxed value and a type tag, and converts to a Firebase
 * Parameter on demand. AnalyticsEvent collects parameters, and its Send dispatches to both back
 * ends, sending nothing when SuperTiles.IsDebug is true. The static Analytics class builds the
 * game's named events: kit start, end and cancel, purchases, logins and ad shows.
 */
using System;
using Firebase.Analytics;

using System.Collections.Generic;
using System.Linq;
using UnityEngine;


public class AnalyticsParameter
{
    public string Name { get; private set; }
    public object Value { get; private set; }
    public AnalyticsParameterType Type { get; private set; }

    public AnalyticsParameter(string name, bool value)
    {
        this.Name = name;
        this.Value = value;
        this.Type = AnalyticsParameterType.Bool;
    }

    public AnalyticsParameter(string name, int value)
    {
        this.Name = name;
        this.Value = value;
        this.Type = AnalyticsParameterType.Int;
    }

    public AnalyticsParameter(string name, float value)
    {
        this.Name = name;
        this.Value = value;
        this.Type = AnalyticsParameterType.Float;
    }

    public AnalyticsParameter(string name, string value)
    {
        this.Name = name;
        this.Value = value;
        this.Type = AnalyticsParameterType.String;
    }

    /// <summary>
    /// Firebase parameters take long, double or string, so a bool becomes 1 or 0 and an int widens
    /// to long. Each value is first unboxed to its exact stored type, because unboxing to any other
    /// type throws.
    /// </summary>
    public Parameter ToFirebaseParameter()
    {
        switch(this.Type)
        {
            case AnalyticsParameterType.Bool:
                
                return new Parameter(Name, ((bool)Value) ? 1L: 0L);
            case AnalyticsParameterType.Int:
                return new Parameter(Name, (long)(int)Value);
            case AnalyticsParameterType.Float:
                return new Parameter(Name, (double)(float)Value);
            case AnalyticsParameterType.String:
                return new Parameter(Name, (string)Value);
            default:
                throw new System.Exception("Could not convert AnalyticsParameter to firebase. Unknown type.");
        }
    }

}      

public class AnalyticsEvent
{
    public string EventName
    {
        get;
        private set;
    }

    private List<AnalyticsParameter> parameters = new List<AnalyticsParameter>();

    public AnalyticsParameter[] Parameters
    {
        // Returns a copy, so callers cannot change the event's list through it.
        get { return parameters.ToArray(); }
    }

    public AnalyticsEvent(string name)
    {
        this.EventName = name;
    }

    public static AnalyticsEvent Create(string name)
    {
        return new AnalyticsEvent(name);
    }

    public AnalyticsEvent AddParam(AnalyticsParameter param)
    {
        parameters.Add(param);
        return this;
    }

    public AnalyticsEvent AddParam(string name, bool value)
    {
        this.AddParam(new AnalyticsParameter(name, value));
        return this;
    }

    public AnalyticsEvent AddParam(string name, int value)
    {
        this.AddParam(new AnalyticsParameter(name, value));
        return this;
    }

    public AnalyticsEvent AddParam(string name, float value)
    {
        this.AddParam(new AnalyticsParameter(name, value));
        return this;
    }

    public AnalyticsEvent AddParam(string name, string value)
    {
        this.AddParam(new AnalyticsParameter(name, value));
        return this;
    }

    public void Send()
    {
        if (!SuperTiles.IsDebug)
        {
            SendFirebase();
            SendAppMetrica();
        }
    }

    /// <summary>
    /// Events with no parameters use the name-only LogEvent overload.
    /// </summary>
    private void SendFirebase()
    {
        if(parameters.Count == 0)
        {
            FirebaseAnalytics.LogEvent(EventName);
            return;
        }

        Parameter[] arr = parameters.Select(x => x.ToFirebaseParameter()).ToArray();

        FirebaseAnalytics.LogEvent(EventName, arr);
    }

    private void SendAppMetrica()
    {
        if (parameters.Count == 0)
        {
            AppMetrica.Instance.ReportEvent(EventName);
            return;
        }

        // AppMetrica gets the raw boxed values, so bools stay bools here while Firebase gets 1 or
        // 0. A repeated name keeps its last value.
        Dictionary<string, object> hash = new Dictionary<string, object>();
        foreach (var item in parameters)
        {
            hash[item.Name] = item.Value;
        }

        AppMetrica.Instance.ReportEvent(EventName, hash);
    }

    public static void Send(string name)
    {
        AnalyticsEvent ev = new AnalyticsEvent(name);
        ev.Send();
    }
}

public static class Analytics
{

    public static void KitStart(Kit kit)
    {
        // Difficulty is cast to int so it is sent as a number.
        int difficulty = (int)MainManager.Instance.Difficulty;
        AnalyticsEvent.Create("kit_start")
            .AddParam("kit_name", kit.Name)
            .AddParam("difficulty", difficulty)
            .Send();
    }

    public static void KitEnd(Kit kit, bool success, int stars, int coins, int hits, bool continuing, int specials)
    {
        int difficulty = (int)MainManager.Instance.Difficulty;
        // success and continue are converted to 0 or 1 before adding, so both back ends receive
        // ints.
        AnalyticsEvent.Create("kit_end")
            .AddParam("kit_name", kit.Name)
            .AddParam("difficulty", difficulty)
            .AddParam("success", success ? 1: 0)

            .AddParam("stars", stars)
            .AddParam("coins", coins)
            .AddParam("hits", hits)
            .AddParam("continue", continuing ? 1: 0)
            .AddParam("specials", specials)

            .Send();
    }

    public static void KitCancel(Kit kit)
    {
        int difficulty = (int)MainManager.Instance.Difficulty;
        AnalyticsEvent.Create("kit_cancel")
            .AddParam("kit_name", kit.Name)
            .AddParam("difficulty", difficulty)
            .Send();
    }

    public static void KitBuyed(Kit kit)
    {
        AnalyticsEvent.Create("kit_buyed")
            .AddParam("kit_name", kit.Name)
            .Send();
    }

    public static void MultiplyCoins(Kit kit, int coins)
    {
        AnalyticsEvent.Create("multiply_coins")
            .AddParam("kit_name", kit.Name)
            .AddParam("coins", coins)
            .Send();
    }

    public static void UnlockKitWithAd(Kit kit)
    {
        AnalyticsEvent.Create("unlock_kit_with_ad")
            .AddParam("kit_name", kit.Name)
            .Send();
    }

    public static void GameCalibrate()
    {
        AnalyticsEvent.Send("game_calibrate");
    }

    public static void LoginWithFacebook()
    {
        AnalyticsEvent.Send("login_with_facebook");
    }

    public static void LoginWithEmail()
    {
        AnalyticsEvent.Send("login_with_mail");
    }

    public static void AccountCreated()
    {
        AnalyticsEvent.Send("account_created");
    }
    
    public static void ShowInterstitial()
    {
        AnalyticsEvent.Send("show_interstitial");
    }

    public static void ShowRewarded()
    {
        AnalyticsEvent.Send("show_rewarded");
    }

    public static void Logout()
    {
        AnalyticsEvent.Send("logout");
    }
}
