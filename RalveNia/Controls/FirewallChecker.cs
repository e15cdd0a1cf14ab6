/*
 * Polls the Windows Firewall state through its COM manager and shows a warning through the
 * notifier whenever the current profile has the firewall on. The constructor creates the COM
 * object and starts a dispatcher timer. Each tick checks the profile and then stretches the timer
 * to its long interval, so the first check comes shortly after startup and later checks are spaced
 * well apart.
 */
using System;
using System.Windows.Threading;
using RalveNia.Services;
using Microsoft.TeamFoundation.Common;
using NLog;

namespace RalveNia.Controls;

/// <summary>
/// Periodically checks whether the Windows Firewall is enabled and warns the user.
/// </summary>
public class FirewallChecker
{
    private readonly NotifierService notifierService;
    private readonly ILogger logger;

    /// <summary>
    /// Creates the firewall manager and starts the periodic check.
    /// </summary>
    /// <param name="notifierService">Service used to show warnings</param>
    /// <param name="logger">The logger</param>
    public FirewallChecker(NotifierService notifierService, ILogger logger)
    {
        this.notifierService = notifierService;
        this.logger = logger;

        logger.Debug("Creating Firewall Checker");

        try
        {
            // Passing false makes the lookup return null instead of throwing when the ProgID is
            // not registered; in that case no timer is created and no check ever runs.
            Type fwMgr = Type.GetTypeFromProgID("HNetCfg.FwMgr", false);

            if (fwMgr != null)
            {
                firewallManager = (INetFwMgr)Activator.CreateInstance(fwMgr);

                if(firewallManager != null)
                {
                    logger.Debug("Firewall Manager created. Checking enabled");
                    // The timer ticks on the creating thread's dispatcher, so this constructor
                    // must be called on a thread whose dispatcher loop is running, normally the UI
                    // thread.
                    timer = new DispatcherTimer(initialTimeSpan, DispatcherPriority.Normal, CheckFirewallStatus, Dispatcher.CurrentDispatcher);
                    timer.Start();
                }
            }
        }
        catch (Exception) 
        { 
            logger.Error("Unable to create Firewall Manager. Checking disabled"); 
        }
    }

    private readonly DispatcherTimer timer;
    private readonly INetFwMgr firewallManager;
    private readonly TimeSpan initialTimeSpan = TimeSpan.FromSeconds(10);
    private readonly TimeSpan timeSpan = TimeSpan.FromMinutes(5);

    private void CheckFirewallStatus(object? sender, EventArgs e)
    {
        logger.Debug("Checking Firewall Status");
        if(firewallManager != null)
        {
            var policy = firewallManager.LocalPolicy;
            if(policy != null)
            {
                var profile = policy.CurrentProfile;
                if(profile != null)
                {
                    logger.Debug("Firewall Status: {0}", profile.FirewallEnabled);
                    if (profile.FirewallEnabled)
                    {
                        notifierService.ShowWarning("Windows Firewall is Enabled.\nYou may not receive data from the ScanSync device. Please disable the firewall or add an exception for ScanSync. See documentation for more information.");
                    }
                }
            }
        }

        // This is set after every tick, so the 10 second first delay becomes 5 minutes from then
        // on.
        timer.Interval = timeSpan;
    }
}
