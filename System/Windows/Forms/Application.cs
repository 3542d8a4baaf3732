/*
 * Exposes static application values for macOS: both paths are read from the main NSBundle,
 * DoEvents returns at once, and OpenForms builds a new empty list on each call.
 */
using System.Collections.Generic;
using System.Runtime.Versioning;

namespace System.Windows.Forms {
    public class Application {

        public static string ExecutablePath {
            get {
                return Foundation.NSBundle.MainBundle.ExecutablePath;
            }
        }

        public static string StartupPath {
            get {
                return Foundation.NSBundle.MainBundle.BundlePath;
            }
        }

        public static void DoEvents()
        {
        }

        public static List<Form> OpenForms {
            get {
                return new List<Form>();
            }
        }
    }
}
