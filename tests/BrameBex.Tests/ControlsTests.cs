/*
 * Drives the CheckList and MultiSelectListView controls inside the app that AppTest starts for
 * each test, building each control through Platform.Invoke. Each test sets or binds a control's
 * items and selections, acts as a user would by selecting a row or tapping a button, and then
 * reads back the ticks, the selections, the raised events or the requested size.
 */
using System.Collections.Generic;
using System.Linq;
using BrameBex.Controls;
using BrameBex.Host;
using Xamarin.Forms;
using Xunit;

namespace BrameBex.Tests
{
    public class ControlsTests : AppTest
    {
        [Fact]
        public void CheckListTicksFromSelectionsTogglesOnTapAndRaisesOkAndCancel()
        {
            var raised = new List<string>();
            // Bound to the page's data, as a page's markup binds it.
            var checkList = Platform.Invoke(() =>
            {
                var control = new CheckList();
                control.SetBinding(CheckList.CheckListItemsProperty, "Items");
                control.SetBinding(CheckList.SelectionsProperty, "Chosen");
                // The page's BindingContext passes down to its Content, which resolves both
                // bindings; the page itself is not kept.
                new ContentPage { Content = control, BindingContext = new { Items = new[] { "PTO", "Boom", "Pony" }, Chosen = new[] { "boom" } } };
                control.SetValue(CheckList.TitleProperty, null);
                return control;
            });
            var model = checkList.ListViewModel;
            model.DoProceed += () => raised.Add("ok");
            model.DoCancel += () => raised.Add("cancel");
            // Chosen holds "boom" in lower case, yet the selection comes back in the item's own
            // spelling, "Boom".
            Assert.Equal(new[] { "Boom" }, model.GetSelections());

            var list = Platform.Invoke(() => Platform.FindAll<ListView>(checkList).Single());
            Platform.Invoke(() => list.SelectedItem = model.WrappedItems[0]);
            // Selecting PTO puts it ahead of Boom, so the selections follow the order of the
            // items, not the order of choosing.
            Assert.Equal(new[] { "PTO", "Boom" }, model.GetSelections());
            // The selection is cleared after the toggle, so tapping the same row again raises a
            // new selection.
            Assert.Null(list.SelectedItem);

            // The last button raises DoProceed and the first raises DoCancel, as the expected
            // order shows.
            Platform.Tap(Platform.Invoke(() => Platform.FindAll<Button>(checkList).Last()));
            Platform.Tap(Platform.Invoke(() => Platform.FindAll<Button>(checkList).First()));
            Assert.Equal(new[] { "ok", "cancel" }, raised);
        }

        [Fact]
        public void CheckListGrowsToItsRowsWhenShownAndShrinksWhenHidden()
        {
            var checkList = Platform.Invoke(() => new CheckList { CheckListItems = new[] { "PTO", "Boom", "Pony" } });
            Platform.Invoke(() => checkList.IsShown = true);
            Platform.RunUntilIdle();
            // Three rows give a height of 150 + 3 times 40 = 270, with the width fixed at 200.
            Assert.Equal((200.0, 150.0 + 3 * 40), Platform.Invoke(() => (checkList.WidthRequest, checkList.HeightRequest)));

            Platform.Invoke(() => checkList.IsShown = false);
            Platform.RunUntilIdle();
            Assert.Equal((0.0, 0.0), Platform.Invoke(() => (checkList.WidthRequest, checkList.HeightRequest)));
        }

        [Fact]
        public void MultiSelectListViewTicksFromSelectionsAndTogglesOnTap()
        {
            var view = Platform.Invoke(() =>
            {
                var control = new MultiSelectListView();
                control.SetBinding(MultiSelectListView.ListItemsProperty, "Fuels");
                control.SetBinding(MultiSelectListView.SelectionsProperty, "Chosen");
                new ContentPage { Content = control, BindingContext = new { Fuels = new[] { "Gasoline", "Diesel" }, Chosen = new List<string> { "Diesel" } } };
                return control;
            });
            var items = view.ListViewModel.WrappedItems;
            Assert.Equal(new[] { false, true }, items.Select(i => i.IsChecked));

            Platform.Invoke(() => view.SelectedItem = items[0]);
            Assert.Equal(new[] { true, true }, items.Select(i => i.IsChecked));
            Assert.Null(view.SelectedItem);
        }
    }
}
