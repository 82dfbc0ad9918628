/*
 * Reads the SSID and BSSID of the Wi-Fi network the Android device is on, and returns either a
 * WifiStateInfo or a failure status. GetCurrentWifiSsidAsync runs its checks in a fixed order:
 * location permission, then GPS or network location being on, then connection info being present,
 * then a readable SSID. The first check that fails decides the status that is returned. Any
 * exception thrown along the way becomes the Unknown status, which carries that exception.
 */
using Android.Content;
using Android.Locations;
using Android.Net.Wifi;
using Biometric.Mobile.Core.Abstractions.Services;
using Biometric.Mobile.Core.Models;
using CSharpFunctionalExtensions;
using Microsoft.Maui.ApplicationModel;
using System;
using System.Threading.Tasks;

namespace Biometric.Mobile.Presentation.Platforms.Android.Services;

internal class AndroidWifiService : IWifiService
{
    public async Task<Result<WifiStateInfo, WifiSsidReceivingResult>> GetCurrentWifiSsidAsync()
    {
        try
        {
            // Permission is requested only when the first check is not Granted, and the status
            // after that request decides the outcome.
            var status = await Permissions.CheckStatusAsync<Permissions.LocationWhenInUse>();
            if (status != PermissionStatus.Granted)
            {
                status = await Permissions.RequestAsync<Permissions.LocationWhenInUse>();
            }

            if (status != PermissionStatus.Granted)
            {
                return Result.Failure<WifiStateInfo, WifiSsidReceivingResult>(
                    new(WifiSsidReceivingStatus.PermissionDenied));
            }

            var locationManager = (LocationManager?)global::Android.App.Application.Context.GetSystemService(Context.LocationService);
            // Either location provider being on is enough, and a null manager counts as both
            // providers being off.
            if (!(locationManager?.IsProviderEnabled(LocationManager.GpsProvider) == true ||
                  locationManager?.IsProviderEnabled(LocationManager.NetworkProvider) == true))
            {
                return Result.Failure<WifiStateInfo, WifiSsidReceivingResult>(
                    new(WifiSsidReceivingStatus.LocationServicesDisabled));
            }

            var wifiManager = (WifiManager?)Platform.CurrentActivity
                .GetSystemService(Context.WifiService);

            if (wifiManager?.ConnectionInfo is not { } info)
            {
                return Result.Failure<WifiStateInfo, WifiSsidReceivingResult>(
                    new(WifiSsidReceivingStatus.NoWifiConnection));
            }

            var ssid = info?.SSID;
            if (string.IsNullOrEmpty(ssid))
            {
                return Result.Failure<WifiStateInfo, WifiSsidReceivingResult>(
                    new(WifiSsidReceivingStatus.UnableToAccessNetwork));
            }

            // An SSID wrapped in double quotes loses them, so a quoted Office becomes Office.
            if (ssid.StartsWith("\"") && ssid.EndsWith("\""))
            {
                ssid = ssid.Substring(1, ssid.Length - 2);
            }

            // This placeholder is compared case-sensitively and only after unquoting, and it maps
            // to DisabledByOs.
            if (ssid.Equals("<unknown ssid>"))
            {
                return Result.Failure<WifiStateInfo, WifiSsidReceivingResult>(
                    new(WifiSsidReceivingStatus.DisabledByOs));
            }

            var bssid = info?.BSSID;

            // The BSSID is passed on as read and may be null, and the WifiStateInfo converts
            // implicitly to a successful Result.
            return new WifiStateInfo()
            {
                IsConnected = true,
                Ssid = ssid,
                Bssid = bssid
            };
        }
        catch (Exception ex)
        {
            return Result.Failure<WifiStateInfo, WifiSsidReceivingResult>(
                    new(WifiSsidReceivingStatus.Unknown, ex));
        }
    }
}
