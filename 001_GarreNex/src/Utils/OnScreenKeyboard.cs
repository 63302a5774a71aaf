/*
 * Runs Windows' on-screen keyboard, osk.exe, through one lazily created shared instance.
 * initDefaultKeyboardOffset stores a settings object and registry path, then writes fixed defaults
 * to the current user's key. Each Show first writes the settings object's non-null properties into
 * that key, then starts osk docked at the bottom, unless the process it started earlier still
 * runs. Close kills that process. On other systems, Show and initDefaultKeyboardOffset do nothing.
 */
using GarreNex.Models;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Win32;
using System;
using System.Diagnostics;
using System.Reflection;
using static System.Runtime.CompilerServices.RuntimeHelpers;

namespace GarreNex.Utils
{
    public sealed class OnScreenKeyboard
    {
        /// <summary>
        /// Lazy&lt;T&gt; defaults to thread-safe creation, so concurrent first reads of Instance
        /// still build a single object.
        /// </summary>
        private static readonly Lazy<OnScreenKeyboard> lazy = new Lazy<OnScreenKeyboard>(() => new OnScreenKeyboard());
        public static OnScreenKeyboard Instance => lazy.Value;

        // 這裡存後台 Process
        private Process oskProcess;

        /// <summary>
        /// Stays null until initDefaultKeyboardOffset runs; while null, resetOSKPos writes nothing
        /// and Show starts osk with whatever the registry already holds.
        /// </summary>
        private OSKKeyboard settingOSKKeyboard;
        /// <summary>
        /// osk registry path
        /// </summary>
        private string regPath;
        private OnScreenKeyboard() { }

        private void StartOsk()
        {
            // Windows' own keyboard: there is none elsewhere.
            if (!OperatingSystem.IsWindows())
                return;
            // Only one process is started. Repeated Show calls do nothing while it runs, until
            // Close clears the field or the user closes the keyboard.
            if (oskProcess != null && !oskProcess.HasExited)
            {
                return;
            }
            // Settings go into the registry before the process starts; this throws
            // GarreNexException if the key cannot be opened, and then osk is not started.
            resetOSKPos();
            var start = new ProcessStartInfo("osk.exe", "/dockbottom")
            {
                UseShellExecute = true
            };

            // Process.Start can return null when no new process is created, which leaves the field
            // null so the next Show tries again.
            oskProcess = Process.Start(start);
        }

        public void Show()
        {
            StartOsk();
        }

        public void Close()
        {
            // Only the process started here is killed; a keyboard opened some other way keeps
            // running.
            if (oskProcess != null)
            {
                oskProcess.Kill(); // 關閉後台 osk
                oskProcess = null;
            }
        }

        public void initDefaultKeyboardOffset(OSKKeyboard oSKKeyboard)
        {
            if (!OperatingSystem.IsWindows())
                return;
            settingOSKKeyboard = oSKKeyboard;
            // The path is trimmed; a null settings object, a null path or a blank path all fall
            // back to the built-in path.
            regPath = oSKKeyboard?.RegistryPath?.Trim() ?? "";
            regPath = string.IsNullOrEmpty(regPath) ? @"Software\\Microsoft\\Osk" : regPath;
            // A missing key gives null and leads to the exception below; the key is never created.
            RegistryKey key = Registry.CurrentUser.OpenSubKey(regPath, writable: true);
            if (key != null)
            {
                // resetOSKPos may later overwrite any of these whose name matches a settings
                // property.
                key.SetValue("ShowClearKeyboard", 0, RegistryValueKind.DWord);
                key.SetValue("ShowNumPad", 1, RegistryValueKind.DWord);
                key.SetValue("UseTextPrediction", 0, RegistryValueKind.DWord);
                key.SetValue("Dock", 1, RegistryValueKind.DWord);
                key.SetValue("WindowLeft", 0, RegistryValueKind.DWord);
                key.Close();
                return;
            }
            throw new GarreNexException("Registry Osk key not found. [" + regPath + "]");
        }

        private void resetOSKPos()
        {
            if (settingOSKKeyboard == null)
            {
                return;
            }
            RegistryKey key = Registry.CurrentUser.OpenSubKey(regPath, true);
            if (key != null)
            {
                // Each public property except RegistryPath, matched ignoring case, becomes a value
                // of the same name; null properties are skipped, so the existing value stays.
                var props = typeof(OSKKeyboard).GetProperties();

                foreach (PropertyInfo prop in props)
                {
                    if (!prop.Name.Equals("RegistryPath", StringComparison.InvariantCultureIgnoreCase) && prop.GetValue(settingOSKKeyboard) != null)
                    {
                        setDWordValue(key, prop.Name, prop.GetValue(settingOSKKeyboard));
                    }
                }
                key.Close();
                return;
            }
            throw new GarreNexException("Registry Osk key not found. [" + regPath + "]");
        }

        private void setDWordValue(RegistryKey registryKey, string keyName, object value)
        {
            // Values pass through their string form: int 5 or "5" writes DWORD 5, while "5.5",
            // "True" or a number outside Int32 range is skipped silently.
            if (Int32.TryParse(value.ToString(), out int intValue))
                registryKey.SetValue(keyName, intValue, RegistryValueKind.DWord);
        }
    }
}
