/*
 * Wraps a DriveSupport serial connection to an Optibus drive, used to install firmware and to
 * recover a drive with a corrupt bootloader. The constructor opens the link and enables
 * communication, and disposing disables it, so an instance is usable only between these two
 * points. Every native error code goes through OptibusConnectionException, which turns non-OK
 * codes into exceptions. Firmware progress and messages from the library reach the caller's
 * feedback object through the nested ProgressFeedback adapter.
 */
using System;
using System.Threading.Tasks;
using DriveSupport;
using Jaltelio.DST.Framework.Firmware;

namespace Jaltelio.DST.Services.Domain.Firmware.Optibus {
    public class OptibusConnection : DisposableBase {
        private readonly DriveSupport.DriveSupport _driveSupport;

        public OptibusConnection(string port) {
            // Passed to the DriveSupport constructor as its key; if the library rejects it,
            // ThrowOnError reports it as an Optibus error right below.
            const string key = "<RSAKeyValue><Modulus>YOUR_DRIVESUPPORT_KEY_MODULUS</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>";
            var errorCode = DriveSupport.DriveSupport.ErrCodeIndex.ERR_OK;

            _driveSupport = new DriveSupport.DriveSupport(key, null, port, 0, out errorCode);
            // Construction fails here before communication is enabled, so a half-opened connection
            // is never returned to the caller.
            OptibusConnectionException.ThrowOnError(errorCode);

            errorCode = _driveSupport.EnableCommunication();
            OptibusConnectionException.ThrowOnError(errorCode);
        }

        protected override void OnDispose() {
            base.OnDispose();

            // Runs after the base disposal logic and shuts down the communication that the
            // constructor enabled.
            _driveSupport.DisableCommunication();
        }

        public Task InstallFirmwareAsync(OptibusFirmwareApplicationMethod applicationMethod, string filePath, IInstallFirmwareFeedback feedback) {
            // ApplyFirmware blocks, so it runs on the thread pool; a non-OK result is thrown
            // inside the task, so callers see it as a faulted task.
            return Task.Run(() => {
                void OnMessage(string m) {
                    feedback.AddChildMessage(m);
                }

                var progressFeedback = new ProgressFeedback(feedback.AddChildProgress, OnMessage);

                // The library's force flag is true only for ForceApply; every other application
                // method passes false.
                var error = _driveSupport.ApplyFirmware(filePath, progressFeedback, applicationMethod == OptibusFirmwareApplicationMethod.ForceApply);
                OptibusConnectionException.ThrowOnError(error);
            });
        }

        public Task<string> BrickedDriveRecoveryAsync() {
            this.LogDebug("Attempting to recover drive");

            // Unlike installation, recovery never throws for a library error: the code is wrapped
            // in an exception only to read its message text, which is returned even when the code
            // is OK.
            return Task.Run(() => {
                var error = _driveSupport.AttemptCorruptBootLoaderRecovery();

                var exception = new OptibusConnectionException(error);

                return exception.OptibusErrorMessage;
            });
        }

        /// <summary>
        /// Adapts the library's progress interface to two callbacks, turning changes to Current
        /// into relative progress steps and passing along only changed messages.
        /// </summary>
        private class ProgressFeedback : IProgressFeedback {
            private int _current;
            private string _message;
            private readonly Action<double> _onProgress;
            private readonly Action<string> _onMessage;

            public ProgressFeedback(Action<double> onProgress, Action<string> onMessage) {
                _onProgress = onProgress;
                _onMessage = onMessage;
            }

            public int Minimum { get; set; }
            public int Maximum { get; set; }
            public string Title { get; set; }
            public bool Cancel { get; }
            public bool IsEnabled { get; set; }
            public bool HideProgressBar { get; set; }

            public int Current {
                get => _current;
                set {
                    // Progress is reported as a fraction of the range covered since the last
                    // update, not as an absolute position; with Minimum 0 and Maximum 200, moving
                    // Current from 50 to 80 reports 30 / 200 = 0.15.
                    var deltaCurrent = value - _current;
                    var range = Maximum - Minimum;

                    // The new value is stored before the early return, so the next step is
                    // measured from it even when nothing was reported.
                    _current = value;

                    // A zero range would divide by zero, and a zero step adds no progress, so
                    // neither is reported; a decrease in Current gives a negative step.
                    if (deltaCurrent == 0 || range == 0)
                        return;

                    var progress = (double) deltaCurrent / range;

                    _onProgress.Invoke(progress);
                }
            }

            public string Message {
                get => _message;
                set {
                    // Setting the same text again does not repeat it to the feedback.
                    if (value == _message)
                        return;
                    _message = value;

                    _onMessage.Invoke(_message);
                }
            }
        }
    }
}
