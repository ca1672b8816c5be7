// Part of the Visual Studio stand-in (see Program.cs): the command bars that the packages' menu
// resources fill.
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using Microsoft.VisualStudio.CommandBars;
using static VsHost.Members;

namespace VsHost
{
    /// <summary>
    /// A control of a command bar: a host item, or a package's button with its command.
    /// </summary>
    internal class MenuItem
    {
        public string Caption;
        public bool BeginGroup;
        public CommandID Command;
        public CommandBarControl Control;
    }

    /// <summary>
    /// The "Project" and "Web Project Folder" bars: a few host items before and after, and between
    /// them the packages' groups by group priority, then load order.
    /// </summary>
    internal class Menus
    {
        private static readonly XNamespace ns = "http://schemas.microsoft.com/VisualStudio/2005-10-18/CommandTable";
        private static readonly Dictionary<string, string> barOfParent = new Dictionary<string, string>
        {
            { "IDM_VS_MENU_PROJECT", "Project" },
            { "IDM_VS_CTXT_WEBPROJECT", "Web Project Folder" }
        };
        private readonly Dictionary<string, List<MenuItem>> bars = new Dictionary<string, List<MenuItem>>
        {
            { "Project", Items("Add Reference...", "Add Existing Item...") },
            { "Web Project Folder", Items("Add", "Build Web Site") }
        };
        private readonly List<Tuple<string, int, List<MenuItem>>> groups = new List<Tuple<string, int, List<MenuItem>>>();
        public readonly CommandBars CommandBars;

        public Menus()
        {
            CommandBars = Make<CommandBars>("Item", F(a =>
            {
                List<MenuItem> items;
                if (!bars.TryGetValue((string)a[0], out items))
                {
                    throw new ArgumentException("No command bar " + a[0]);
                }
                // Controls.Item in this stub takes only a 1-based number (a caption fails in
                // Convert.ToInt32), unlike the Office CommandBarControls.Item, which also accepts
                // a control's caption.
                return Make<CommandBar>("Controls", Make<CommandBarControls>(
                    "Count", F(b => items.Count),
                    "Item", F(b => Item(items.Select(i => i.Control).ToList(), b[0])),
                    "GetEnumerator", F(b => items.Select(i => i.Control).ToList().GetEnumerator())));
            }));
        }

        /// <summary>
        /// Reads a package's menu resource (.vsct) and returns its buttons' texts and commands.
        /// </summary>
        public List<MenuItem> Add(XDocument vsct)
        {
            Dictionary<string, string> symbols = new Dictionary<string, string>();
            foreach (XElement symbol in vsct.Descendants(ns + "GuidSymbol").Concat(vsct.Descendants(ns + "IDSymbol")))
            {
                symbols[(string)symbol.Attribute("name")] = (string)symbol.Attribute("value");
            }
            List<MenuItem> buttons = new List<MenuItem>();
            foreach (XElement group in vsct.Descendants(ns + "Group"))
            {
                string id = (string)group.Attribute("id");
                List<MenuItem> groupButtons = vsct.Descendants(ns + "Button")
                    .Where(b => (string)b.Element(ns + "Parent").Attribute("id") == id)
                    .OrderBy(b => Number((string)b.Attribute("priority")))
                    .Select(b => new MenuItem
                    {
                        Caption = b.Descendants(ns + "ButtonText").First().Value,
                        Command = new CommandID(new Guid(symbols[(string)b.Attribute("guid")]), Number(symbols[(string)b.Attribute("id")]))
                    }).ToList();
                buttons.AddRange(groupButtons);
                IEnumerable<XElement> placements = vsct.Descendants(ns + "CommandPlacement").Where(p => (string)p.Attribute("id") == id);
                foreach (XElement placement in placements.Concat(new[] { group }))
                {
                    string bar;
                    if (barOfParent.TryGetValue((string)placement.Element(ns + "Parent").Attribute("id"), out bar))
                    {
                        List<MenuItem> items = groupButtons.Select(b => new MenuItem { Caption = b.Caption, Command = b.Command }).ToList();
                        groups.Add(Tuple.Create(bar, Number((string)placement.Attribute("priority")), items));
                    }
                }
            }
            return buttons;
        }

        /// <summary>
        /// Puts the groups into their bars, the first control of each group with BeginGroup.
        /// </summary>
        public void Build()
        {
            foreach (Tuple<string, int, List<MenuItem>> group in groups.OrderBy(g => g.Item2))
            {
                group.Item3[0].BeginGroup = true;
                bars[group.Item1].InsertRange(bars[group.Item1].Count - 1, group.Item3);
            }
            foreach (List<MenuItem> items in bars.Values)
            {
                items[items.Count - 1].BeginGroup = true;
                foreach (MenuItem item in items)
                {
                    item.Control = MakeControl(item, items);
                }
            }
        }

        public void Print()
        {
            foreach (KeyValuePair<string, List<MenuItem>> bar in bars)
            {
                Console.WriteLine(bar.Key + ":");
                for (int i = 0; i < bar.Value.Count; i++)
                {
                    Console.WriteLine((i > 0 && bar.Value[i].BeginGroup ? "  ----" + Environment.NewLine : "") + "  " + bar.Value[i].Caption);
                }
            }
        }

        private static CommandBarControl MakeControl(MenuItem item, List<MenuItem> items)
        {
            return Make<CommandBarControl>(
                "Caption", F(a => item.Caption),
                "Index", F(a => items.IndexOf(item) + 1),
                "BeginGroup", F(a => item.BeginGroup),
                "set_BeginGroup", F(a => item.BeginGroup = (bool)a[0]),
                "Move", F(a =>
                {
                    // Takes the control out and puts it back so that it stands at position Before.
                    items.Remove(item);
                    // The Bar argument in a[0] is ignored here, so the control only moves within
                    // its own bar, whereas the Office CommandBarControl.Move moves it to the given
                    // bar.
                    items.Insert(Convert.ToInt32(a[1]) - 1, item);
                    return item.Control;
                }));
        }

        private static List<MenuItem> Items(params string[] captions)
        {
            return captions.Select(c => new MenuItem { Caption = c }).Concat(new[] { new MenuItem { Caption = "Properties" } }).ToList();
        }

        private static int Number(string hex)
        {
            return int.Parse(hex.Substring(2), NumberStyles.HexNumber);
        }
    }
}
