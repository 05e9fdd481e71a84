// The host's command line: starts the phone with the app (HostApp.Start), then runs one command a
// line from standard input (HostApp.Run) and prints what the screen shows after each:
//   show                       print the screen again
//   tap <x:Name or text>       a button, image button, toolbar item, tab, check box, switch, radio
//                              button, a view or span with a tap gesture; on an entry or search bar:
//                              the keyboard's enter/search key; on an open dialog: its button
//   outside                    a tap on the dimmed background around the top popup
//   type <x:Name> <text>       text into an entry, editor or search bar
//   pick <x:Name> <index|date> a picker's item, or a date/time picker's value
//   item <x:Name> <index> [<text>]  a row of a list (rows up to it appear first), on its part
//                              that shows text if given
//   back                       Android's back button
//   pull [x:Name]              pull to refresh (the RefreshView or list named, else the first on screen)
//   goto <route>               Shell.Current.GoToAsync(route)
//   web <field>=<value> …      submit the first form of the web page on screen
//   sleep [seconds]            the app goes to the background (and stays there that long)
//   resume                     the app comes back
//   push <json>                the user opens a notification: {"title":…,"body":…,"extras":{…}}
//   network off|on             the phone loses its network or gets it back
//   wait <ms>                  let the app run
//   quit
// A name may also be the kind of a view that has no x:Name (Switch, Entry …): the first one shown;
// with #n, the n-th view of that kind (or one derived from it) on screen (Entry#2, ListView#1).
// Settings: QUADAFEN_DATA (the app's storage), QUADAFEN_SERVER (a running PortalServer, else one
// is started in this process), QUADAFEN_OFFLINE, QUADAFEN_NOTIFICATIONS (0: the app may not notify).
using System;

namespace QuadaFen.Host
{
    public static class Program
    {
        public static int Main()
        {
            using (var host = HostApp.Start())
            {
                host.WriteOut(host.Run("show"));
                string line;
                while (!host.Quit && (line = Console.In.ReadLine()) != null)
                {
                    host.WriteOut("> " + line + Environment.NewLine);
                    host.WriteOut(host.Run(line));
                }
            }
            return 0;
        }
    }
}
