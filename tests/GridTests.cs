/*
 * Drives PropertyGrid views of the map classes as a user would, without real clicks. Grid shows a
 * form holding a grid bound to a map; Items flattens the grid's rows from the root, and Item,
 * Labels, Names and Paths pick rows or their texts from that list, refreshing first so rows shown
 * or hidden by the last edit are seen. EditorService stands in for the grid's drop-down service:
 * DropDownControl runs the test's action on the editor's control and returns, so the editor reads
 * the result at once. Commit and GridEdit reach non-public grid entries by reflection so the same
 * events fire as for a real edit.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using BitMap.Protocol;
using Xunit;

namespace LanroNo.Tests
{
    /// <summary>The PropertyGrid's drop-down service: the test plays the user on the control shown.</summary>
    class EditorService : IWindowsFormsEditorService, IServiceProvider
    {
        readonly Action<Control> user;
        public EditorService(Action<Control> user) { this.user = user; }
        public object GetService(Type serviceType) { return serviceType == typeof(IWindowsFormsEditorService) ? this : null; }
        public void DropDownControl(Control control) { user(control); }
        public void CloseDropDown() { }
        public DialogResult ShowDialog(Form dialog) { return DialogResult.OK; }
    }

    public class GridTests
    {
        static PropertyGrid Grid(object selected)
        {
            Form form = new Form();
            PropertyGrid grid = new PropertyGrid { Dock = DockStyle.Fill };
            form.Controls.Add(grid);
            form.Show();
            grid.SelectedObject = selected;
            return grid;
        }

        /// <summary>
        /// Depth-first, each row before its children, so the list follows the grid's order from top
        /// to bottom.
        /// </summary>
        static IEnumerable<GridItem> Items(GridItem item)
        {
            yield return item;
            foreach (GridItem child in item.GridItems)
                foreach (GridItem inner in Items(child))
                    yield return inner;
        }

        static List<GridItem> Items(PropertyGrid grid)
        {
            // Refresh rebuilds the rows, so properties shown or hidden by the last change are
            // counted; the root is found by climbing from the selected row.
            grid.Refresh();
            GridItem root = grid.SelectedGridItem;
            while (root.Parent != null) root = root.Parent;
            return Items(root).ToList();
        }

        static GridItem Item(PropertyGrid grid, string parent, string label)
        {
            // Single throws unless exactly one row has this label under a parent with this label,
            // so a hidden row fails the lookup.
            return Items(grid).Single(i => i.Label == label && i.Parent.Label == parent);
        }

        static string[] Labels(PropertyGrid grid, GridItemType type)
        {
            return Items(grid).Where(i => i.GridItemType == type).Select(i => i.Label).ToArray();
        }

        // Strings, not grid items: xunit's report of a failed search through grid items never ends.
        static string[] Names(PropertyGrid grid)
        {
            return Items(grid).Where(i => i.PropertyDescriptor != null).Select(i => i.PropertyDescriptor.Name).ToArray();
        }

        static string[] Paths(PropertyGrid grid)
        {
            return Items(grid).Where(i => i.Parent != null).Select(i => i.Parent.Label + "/" + i.Label).ToArray();
        }

        /// <summary>Sets a row's value as the grid does when an edit is committed, and raises its event.</summary>
        static void Commit(PropertyGrid grid, GridItem item, object value)
        {
            object old = item.Value;
            // A row directly under a category belongs to the selected object; a nested row belongs
            // to the value of the row above it.
            object owner = item.Parent.GridItemType == GridItemType.Category ? grid.SelectedObject : item.Parent.Value;
            item.PropertyDescriptor.SetValue(owner, value);
            // Raising the event through the grid runs its PropertyValueChanged handlers, such as
            // the gas map's, which SetValue alone would not reach.
            typeof(PropertyGrid).GetMethod("OnPropertyValueChanged", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(grid, new object[] { new PropertyValueChangedEventArgs(item, old) });
        }

        /// <summary>Opens a row's drop-down editor through the grid's own entry, as a click on its button does.</summary>
        static void GridEdit(GridItem item, Action<Control> user)
        {
            // The EditValue taking the editor service is found on the row's runtime type by that
            // one parameter type, public or not, and invoked with the test's service.
            item.GetType().GetMethod("EditValue", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new[] { typeof(IWindowsFormsEditorService) }, null)
                .Invoke(item, new object[] { new EditorService(user) });
        }

        static object Edit(System.Drawing.Design.UITypeEditor editor, object instance, object value, Action<Control> user)
        {
            return editor.EditValue(new GridContext(instance), new EditorService(user), value);
        }

        /// <summary>Picks a day on the editor's calendar as a click does.</summary>
        static void Pick(Control calendar, DateTime day)
        {
            ((MonthCalendar)calendar).SetDate(day);
            // SetDate alone raises no DateSelected, so the event a click raises is raised here
            // with the same day as start and end.
            typeof(MonthCalendar).GetMethod("OnDateSelected", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(calendar, new object[] { new DateRangeEventArgs(day, day) });
        }

        static void Tick(Control dropDown, string box)
        {
            dropDown.Controls.OfType<CheckBox>().Single(c => c.Text == box).Checked = true;
        }

        [Fact]
        public void MainMapShowsItsCategoriesListsAndTheGasesItsBitmapMarks()
        {
            LarkMain map = new LarkMain(false);
            PropertyGrid grid = Grid(map);

            Assert.Contains(" Basic Info", Labels(grid, GridItemType.Category));
            TypeConverter types = Item(grid, " Basic Info", "Sensor Type").PropertyDescriptor.Converter;
            Assert.Equal(TypeHelper.SensorTypeDict.Count, types.GetStandardValues().Count);
            Assert.Contains("Gas 1", Labels(grid, GridItemType.Property));

            object bitmap = Edit(new BitmapEditor(), map, map.SensorMap, box => Tick(box, "GAS 3"));
            map.SensorMap = (LarkMainBitmap)bitmap;
            // The map's default bitmap 0xFE with bit 2 cleared for GAS 3 gives 0xFA; Sensor3 is
            // then listed while Sensor2 stays hidden.
            Assert.Equal(0xFA, map.SensorMap.Bitmap);
            Assert.Contains("Sensor3", Names(grid));
            Assert.DoesNotContain("Sensor2", Names(grid));

            // The date editors return text made from the picked day: eight digits for the day
            // editor, four for the year-and-month one.
            object date = Edit(new MyDateTimeEditor(), map, "20240131", box => Pick(box, new DateTime(2025, 2, 3)));
            Assert.Equal("20250203", date);
            object month = Edit(new ShortDateTimeEditor(), map.SensorSN, "2401", box => Pick(box, new DateTime(2026, 11, 3)));
            Assert.Equal("2611", month);
        }

        [Fact]
        public void GasMapHidesCalibrationRowsUntilTicked()
        {
            LarkGas gas = new LarkGas(false);
            PropertyGrid grid = Grid(gas);
            // Hooked up as an owning form would do it; Commit and GridEdit raise this event.
            grid.PropertyValueChanged += gas.PropertyValueChanged;

            // Labels keep their leading space or no-break space, and the array checks the grid's
            // order as well.
            Assert.Equal(new[] { " Basic Info", " Lookup Table", " User Calibration Data", "\u00A0Manufactory Calibration Data", "\u00A0X$ Gas Compensation" },
                Labels(grid, GridItemType.Category));
            Assert.DoesNotContain("Gas User Zero Calibration Data", Labels(grid, GridItemType.Property));

            GridEdit(Item(grid, " User Calibration Data", "Gas User Calib Available Bitmap"), box => Tick(box, "Zero Calibration"));
            Assert.Contains("Gas User Zero Calibration Data", Labels(grid, GridItemType.Property));

            GridItem chamber = Item(grid, "Gas DAQ Chamber Temp", "Data");
            // Chamber values move one place along in TableAll: the third, 2983, is expected at
            // index 3.
            Commit(grid, chamber, new[] { 2981, 2982, 2983, 2984, 2985, 2986, 2987, 2988 });
            Assert.Equal(2983, gas.TableAll.iTableData[3]);

            int[] all = (int[])gas.TableAll.Table.Clone();
            all[9 * 3 + 2] = 4321;
            // Index 29 of the whole table is expected back in Table5 at index 1.
            Commit(grid, Item(grid, "All Lookup Tables", "Data"), all);
            Assert.Equal(4321, gas.Table5.iTableData[1]);
        }

        [Fact]
        public void CalibrationMapExpandsItsGasesAndEditsTheirArrays()
        {
            LarkCalibration calibration = new LarkCalibration(false);
            PropertyGrid grid = Grid(calibration);

            Assert.Equal(new[] { " User Calibration Data" }, Labels(grid, GridItemType.Category));
            // Each gas row is read-only as a value, yet it expands into its own rows, listed as
            // 'Gas n/label' paths.
            Assert.True(Item(grid, " User Calibration Data", "Gas 1").PropertyDescriptor.IsReadOnly);
            Assert.Contains("Gas 4/Gas User Calib Available Bitmap", Paths(grid));
            Assert.DoesNotContain("Gas User Zero Calibration Data", Labels(grid, GridItemType.Property));

            object ticked = Edit(new BitmapEditor(), calibration.Gas1, calibration.Gas1.UserCaliBitmap, box => Tick(box, "Zero Calibration"));
            calibration.Gas1.UserCaliBitmap = (UserCalBitmap)ticked;
            Assert.Contains("Gas 1/Gas User Zero Calibration Data", Paths(grid));
            Assert.DoesNotContain("Gas 1/Gas User Calib Span 1 Data", Paths(grid));

            uint[] edited = (uint[])Edit(new BitMap.Protocol.ArrayEditor(), calibration.Gas1, new uint[] { 1, 2, uint.MaxValue }, dropDown =>
            {
                object rows = dropDown.Controls.OfType<PropertyGrid>().Single().SelectedObject;
                // The drop-down holds a grid over one property per array element, named by index;
                // only browsable ones are taken, and values go in as text.
                PropertyDescriptorCollection shown = TypeDescriptor.GetProperties(rows, new Attribute[] { BrowsableAttribute.Yes });
                shown["1"].SetValue(rows, "42");
                shown["2"].SetValue(rows, "7");
                shown["0"].SetValue(rows, "");
            });
            Assert.Equal(new[] { uint.MaxValue, 42u, 7u }, edited);
        }
    }
}
