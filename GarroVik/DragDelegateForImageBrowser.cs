/*
 * Drop callback signature that receives the sender NSObject and a list of file strings.
 */
using System.Collections.Generic;
using AppKit;
using Foundation;

namespace GarroVik
{
    public delegate void DragDelegateForImageBrowser(NSObject sender, List<string> files);
}
