/*
 * Lets the user choose an input's number, name and inverted flag, either for a new input or to
 * edit an existing one, and hands the result back to an awaiting caller. The caller builds the
 * page with a constructor, then passes it to GetDeviceInputAsync, which adds the toolbar button,
 * pushes the page and awaits a task. The two list sections keep one checkmark each and write each
 * tap into the shared input object. The toolbar button validates the picked number and completes
 * the task, after which GetDeviceInputAsync pops the page and returns that input.
 */
using System;
using System.Threading.Tasks;
using BrameBex.Controls;
using BrameBex.Models;
using BrameBex.resx;
using System.Runtime.CompilerServices;
using Xamarin.Forms;
using BrameBex;
using System.Linq;
using Enumerations = BrameBex.Enumerations;
using System.Collections.Generic;

namespace BrameBex
{
	public partial class ConfigureInput : ContentPage
	{
        /// <summary>
        /// Default for a new input; its Name "None" matches no cell text, so no row in the input
        /// section starts checked.
        /// </summary>
        private Input input = new Input { Name = "None", Inverted = false, InputNumber = 1 };
        /// <summary>
        /// Static, so GetDeviceInputAsync labels the button with whichever constructor ran most
        /// recently: "Add" for new, "Save" for edit.
        /// </summary>
        private static string toolBarItemText = "Add";
        private string inputText;
        private int maxInputNumber;
        /// <summary>
        /// Completed only by goNext; GetDeviceInputAsync awaits its task to learn when the user is
        /// done.
        /// </summary>
        private TaskCompletionSource<Input> taskCompletionSource = new TaskCompletionSource<Input>();
        /// <summary>
        /// Maps a TID to its display label; the labels become the input rows, and taps map a label
        /// back to its key.
        /// </summary>
        private Dictionary<int, string> tids = new Dictionary<int, string>();

        public ConfigureInput(int maxNumInputs)
        {
            toolBarItemText = "Add";
            inputText = "New Input";
            maxInputNumber = maxNumInputs;
            initializeScreen(maxNumInputs);
        }

        public ConfigureInput(Input _input, int maxNumInputs)
        {
            toolBarItemText = "Save";
            inputText = AppResources.Input + " " + _input.InputNumber.ToString();
            input = _input;
            maxInputNumber = maxNumInputs;
            initializeScreen(maxInputNumber);
        }

        private void initializeScreen(int numInputs)
        {
            Util.SetCultureAndLanguage();
            InitializeComponent();
            createInputOptionList(numInputs);
            // The picker holds "1".."max" in order, so input number 3 selects index 2.
            inputNumberPicker.SelectedIndex = input.InputNumber - 1;
            Title = inputText;

            tids.Add(745, "PTO");
            tids.Add(777, "Boom");
            tids.Add(784, "Pony");

            // Key -1 marks the removal choice, so picking it sets TID to -1.
            tids.Add(-1, "None (Remove input)");

            var cellListInput = tids.Values.ToList().Select(i => CreateTextCellWithTappedHandler(i, OnInputCellTapped)).ToList<Cell>();
            var cellListInverted = new List<string> { "Yes", "No" }.Select(i => CreateTextCellWithTappedHandler(i, OnInvertedCellTapped)).ToList<Cell>();

            inputSection.Add(cellListInput);
            invertedSection.Add(cellListInverted);
            // Must run after both sections are filled, since it only marks cells already added.
            setSelections();
        }

        public void goBack(object sender, EventArgs args)
        {
            Navigation.PopModalAsync();
        }

        protected override void OnPropertyChanged([CallerMemberName]string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
        }

        private void createInputOptionList(int numMaxInputs)
        {
            for (int i = 1; i <= numMaxInputs; i++)
            {
                inputNumberPicker.Items.Add(i.ToString());
            }
        }

        /// <summary>
        /// Rejects a bad pick with an alert and leaves the title unchanged; a valid pick retitles
        /// the page, e.g. "Input 4".
        /// </summary>
        private void inputNumberUpdated(object sender, EventArgs e)
        {
            if (!isInputNumberValid())
            {
                displayInputNumberValidationError();
                return;
            }
            inputText = AppResources.Input + " " + inputNumberPicker.Items[inputNumberPicker.SelectedIndex];
            Title = inputText;
           
        }

        private void displayInputNumberValidationError()
        {
            DisplayAlert("Input Error", string.Format("Input Number must be a whole number between 1 - {0}.", maxInputNumber), "Ok");
        }

        /// <summary>
        /// Besides checking, a valid pick writes its number into input.InputNumber, so goNext
        /// returns the latest picked number. No selection (index -1) or a value outside
        /// 1..maxInputNumber returns false.
        /// </summary>
        private bool isInputNumberValid()
        {
            if (inputNumberPicker.SelectedIndex >= 0)
            {
                int tempNumber;
                if (Int32.TryParse(inputNumberPicker.Items[inputNumberPicker.SelectedIndex], out tempNumber))
                {
                    if (tempNumber > 0 && tempNumber <= maxInputNumber)
                    {
                        input.InputNumber = tempNumber;
                        return true;
                    }
                    return false;
                }
                return false;

            }
            return false;
        }

        private void setSelections()
        {
            // The cast relies on every cell in the section being a TextCell_WithRightAlignImage,
            // which CreateTextCellWithTappedHandler ensures.
            foreach (TextCell_WithRightAlignImage cell in inputSection.Cast<TextCell_WithRightAlignImage>())
            {
                if (input.Name == cell.Name)
                {
                    cell.ImageType = Enumerations.AccessoryType.Checkmark;
                }
                else
                {
                    cell.ImageType = Enumerations.AccessoryType.None;
                }
            }

            foreach (TextCell_WithRightAlignImage cell in invertedSection.Cast<TextCell_WithRightAlignImage>())
            {
                // With a true or false flag, exactly one of "Yes" and "No" gets the checkmark.
                if (input.Inverted == true && cell.Name == "Yes")
                {
                    cell.ImageType = Enumerations.AccessoryType.Checkmark;
                }
                else if (input.Inverted == false && cell.Name == "No")
                {
                    cell.ImageType = Enumerations.AccessoryType.Checkmark;
                }
                else
                {
                    cell.ImageType = Enumerations.AccessoryType.None;
                }
            }
        }

        private TextCell_WithRightAlignImage CreateTextCellWithTappedHandler(string text, EventHandler handler)
        {
            var textCell = new TextCell_WithRightAlignImage
            {
                Name = text,
                Text = text,
                ImageType = Enumerations.AccessoryType.None
            };

            textCell.Tapped += handler;
            return textCell;
        }

        private void goNext(object sender, EventArgs e)
        {
            if (isInputNumberValid())
            {
                // Completes the task awaited in GetDeviceInputAsync, which then pops this page and
                // hands the input back; a second tap before the pop finds it completed.
                taskCompletionSource.TrySetResult(input);
            }
            else
            {
                displayInputNumberValidationError();
            }
        }

        void OnInputCellTapped(object sender, EventArgs e)
        {
            TextCell_WithRightAlignImage sel_cell = (TextCell_WithRightAlignImage)sender;
            // Clears every row and checks the tapped one, so only one input row stays marked.
            foreach (TextCell_WithRightAlignImage cell in inputSection.Cast<TextCell_WithRightAlignImage>())
            {
                cell.ImageType = Enumerations.AccessoryType.None;
                if (cell.Name == sel_cell.Name)
                {
                    cell.ImageType = Enumerations.AccessoryType.Checkmark;
                }
            }
            input.Name = sel_cell.Name;
            // Reverse lookup by label; since labels are unique, the label "Boom" gives TID 777.
            input.TID = tids.Where(x => x.Value == input.Name).FirstOrDefault().Key;
        }

        void OnInvertedCellTapped(object sender, EventArgs e)
        {
            TextCell_WithRightAlignImage sel_cell = (TextCell_WithRightAlignImage)sender;
            foreach (TextCell_WithRightAlignImage cell in invertedSection.Cast<TextCell_WithRightAlignImage>())
            {
                cell.ImageType = Enumerations.AccessoryType.None;
                if (cell.Name == sel_cell.Name)
                {
                    cell.ImageType = Enumerations.AccessoryType.Checkmark;
                }
            }
            // Any row other than "Yes" sets the flag to false.
            input.Inverted = sel_cell.Name == "Yes";
        }

        /// <summary>
        /// Await this for the finished input; the returned task stays pending until a valid number
        /// is confirmed.
        /// </summary>
        public static async Task<Input> GetDeviceInputAsync(INavigation navigation, ConfigureInput page)
        {

            // The toolbar command calls goNext with a null sender, which goNext never reads.
            page.ToolbarItems.Add(new ToolbarItem { Text = toolBarItemText, Command = new Command(() => page.goNext(null, new EventArgs())) });

            await navigation.PushAsync(page);

            Input input = await page.taskCompletionSource.Task;

            // The page is popped only after the task completes, so the input is returned once the
            // page has been removed.
            await page.Navigation.PopAsync();
            return input;
        }

    }
}
