// Stand-in for the Adjust SDK for Unity (namespace com.adjust.sdk): nothing is sent anywhere; the
// start and each tracked event are written as one log line with their parameters. No attribution
// server exists here, so the attribution callback is kept but never called.
using System;
using System.Globalization;
using UnityEngine;

namespace com.adjust.sdk
{
    public enum AdjustEnvironment
    {
        Sandbox,
        Production
    }

    public enum AdjustLogLevel
    {
        Verbose = 1,
        Debug,
        Info,
        Warn,
        Error,
        Assert,
        Suppress
    }

    public class AdjustAttribution
    {
        public string network;
    }

    public class AdjustConfig
    {
        internal readonly string appToken;
        internal readonly AdjustEnvironment environment;
        internal AdjustLogLevel logLevel = AdjustLogLevel.Info;
        internal Action<AdjustAttribution> attributionChangedDelegate;
        internal string sceneObjectName;

        public AdjustConfig(string appToken, AdjustEnvironment environment)
        {
            this.appToken = appToken;
            this.environment = environment;
        }

        public void setLogLevel(AdjustLogLevel logLevel)
        {
            this.logLevel = logLevel;
        }

        public void setAttributionChangedDelegate(Action<AdjustAttribution> attributionChangedDelegate, string sceneName = "Adjust")
        {
            this.attributionChangedDelegate = attributionChangedDelegate;
            sceneObjectName = sceneName;
        }
    }

    public class AdjustEvent
    {
        internal readonly string eventToken;
        internal double? revenue;
        internal string currency;
        internal string transactionId;

        public AdjustEvent(string eventToken)
        {
            this.eventToken = eventToken;
        }

        public void setRevenue(double amount, string currency)
        {
            revenue = amount;
            this.currency = currency;
        }

        public void setTransactionId(string transactionId)
        {
            this.transactionId = transactionId;
        }
    }

    public static class Adjust
    {
        private static AdjustConfig config;

        public static void start(AdjustConfig adjustConfig)
        {
            if (adjustConfig == null)
            {
                return;
            }
            config = adjustConfig;
            // These log lines are written whatever logLevel is, Suppress included, while the SDK's
            // own logging follows the level.
            Debug.Log("[Adjust] start app=" + config.appToken + " environment=" + config.environment + " logLevel=" + config.logLevel);
        }

        public static void trackEvent(AdjustEvent adjustEvent)
        {
            if (adjustEvent == null)
            {
                return;
            }
            string line = "[Adjust] event " + adjustEvent.eventToken;
            if (config == null)
            {
                line += " (before start)";
            }
            if (adjustEvent.revenue.HasValue)
            {
                line += " revenue=" + adjustEvent.revenue.Value.ToString("0.####", CultureInfo.InvariantCulture) + " " + adjustEvent.currency;
            }
            if (!string.IsNullOrEmpty(adjustEvent.transactionId))
            {
                line += " transactionId=" + adjustEvent.transactionId;
            }
            Debug.Log(line);
        }
    }
}
