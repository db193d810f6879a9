/*
 * Creates or edits one automatic dish-adding rule in
 * GeneralSettingsControl.GeneralSettings.AutoAddingDishes. On load the form reads all products and
 * scales from EntityManager and numbers each non-deleted one whose display name is not already
 * listed. It binds name-to-number dictionaries to the combo boxes, and the products and scales
 * fields map those numbers back to ids. The SelectedIndexChanged handlers show, hide and refill
 * the trigger and size controls as the type, dish and trigger change. SaveButton_Click validates
 * the choices, turns the positions back into ids and saves the settings; for an existing rule,
 * Load first copies its values into the controls.
 */
using System;
using System.Windows.Forms;
using System.Linq;
using System.Collections.Generic;
using DevExpress.XtraEditors;
using Get.KioskData.Menu;
using ObriRel.Back.Kiosk.Properties;
using Resto.Data;
using Resto.Framework.Data;

namespace ObriRel.Back.Kiosk.GeneralSettings
{
    /// <summary>
    /// The code for automatic adding dish form.
    /// </summary>
    public partial class AutoAddingDishForm : Form
    {
        /// <summary>
        /// Defines products that will be added.
        /// </summary>
        private readonly Dictionary<string, int> productsForComboBox = new Dictionary<string, int>();

        /// <summary>
        /// Defines products that is a trigger to add the indicated dish (or any dish).
        /// </summary>
        private readonly Dictionary<string, int> productsForSourceTriggerComboBox = new Dictionary<string, int>();
        /// <summary>
        /// Maps a combo position to a product id, keyed by the same numbers stored in both product
        /// dictionaries, so one lookup serves the dish-to-add and the trigger-dish combos. Position
        /// 0 is the empty entry and has no key here.
        /// </summary>
        private readonly Dictionary<int, System.Guid> products = new Dictionary<int, System.Guid>();
        /// <summary>
        /// Maps a combo position to a scale's id and name; key 0 holds the empty placeholder with
        /// Guid.Empty. Names are unique across entries, because Load skips repeats, so ToDictionary
        /// on the names in the handlers cannot meet a duplicate key.
        /// </summary>
        private readonly Dictionary<int, (System.Guid Id, string Name)> scales = new Dictionary<int, (System.Guid Id, string Name)>();

        /// <summary>
        /// Instance of the edited automatic dish adding or null.
        /// </summary>
        private readonly SKAutoAddingDish _autoAddingDish;

        /// <summary>
        /// List of product nomenclature.
        /// </summary>
        private List<Product> allProducts;

        /// <summary>
        /// List of scale.
        /// </summary>
        private List<ProductScale> allScales;

        /// <summary>
        /// Required to run form setting.
        /// </summary>
        private bool skipNextSizeRebuild;

        /// <summary>
        /// Initializes a new instance of the <see cref="AutoAddingDishForm"/> class.
        /// </summary>
        /// <param name="autoAddingDish">The auto adding dish.</param>
        public AutoAddingDishForm(SKAutoAddingDish autoAddingDish = null)
        {
            // Stored before InitializeComponent, so it is already set when the Load event handler
            // reads it.
            _autoAddingDish = autoAddingDish;
            InitializeComponent();
        }

        /// <summary>
        /// Processing code at the stage of creating a form
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void AutoAddingDishForm_Load(object sender, EventArgs e)
        {
            // Captions come from localized resources and replace the designer texts. The trigger
            // controls, the every-dish box and the size combo start hidden until a type or a
            // multi-size dish is chosen.
            Text = Resources.AutoAddingDishes;
            amountLabel.Text = Resources.Amount;
            sourceTriggerLabel.Text = Resources.ToDishLabel;
            sourceTriggerLabel.Hide();
            dishToAddLabel.Text = Resources.DishToAdd;
            typeLabel.Text = Resources.Type;
            saveButton.Text = Resources.Save;
            forEveryDishCheckBox.Text = Resources.ForEveryDish;
            forEveryDishCheckBox.Hide();
            forAllSizesCheckBox.Text = Resources.ForEverySizesCheckBox;
            sizeLabel.Text = Resources.Size;
            toDishSizeLabel.Text = Resources.Size;
            sizeComboBox.Hide();

            // The whole catalogue is loaded once here; every later handler and the save step
            // search these lists rather than querying again.
            allProducts = EntityManager.INSTANCE.GetAll<Product>().ToList();
            allScales = EntityManager.INSTANCE.GetAll<ProductScale>().ToList();

            // Position 0 of every list is an empty entry, so a selected index of 0 means nothing
            // is chosen; the save validation rejects any index at or below 0.
            productsForComboBox.Add(string.Empty, 0);
            productsForSourceTriggerComboBox.Add(string.Empty, 0);
            scales.Add(0, (System.Guid.Empty, string.Empty));
            // x is the next combo position and also the key into products; it grows only when a
            // product is actually added, so positions stay contiguous.
            var x = 1;
            var selectedIndexDish = 0;
            Product searchingProduct = null;
            int selectedTriggerDishIndex = 0;

            // Only non-deleted products are listed; a stored rule that refers to a deleted product
            // finds no match and shows the empty entry.
            foreach (var product in from p in allProducts where !p.Deleted select p)
            {
                // The display text joins the local name, the type and the number; it is the
                // dictionary key, so two products giving the same text cannot both be listed.
                var productName = $"{product.NameLocal} ({product.Type}). {Resources.Num} {product.Num}";
                if (productsForComboBox.ContainsKey(productName))
                {
                    // The later duplicate is dropped before x is used, so it gets no position and
                    // cannot be selected.
                    continue;
                }

                // If the AutoAddingDish is initialized, we want to select its dish in the form.
                if (_autoAddingDish != null)
                {
                    // Remembers the position of the rule's trigger dish, applied after the type is
                    // restored.
                    if (_autoAddingDish.DishId.HasValue && _autoAddingDish.DishId == product.Id)
                    {
                        selectedTriggerDishIndex = x;
                    }

                    // Keeps the product itself as well as its position, because its sizes are
                    // needed below to fill the size combo.
                    if (_autoAddingDish.AddingDishId == product.Id)
                    {
                        searchingProduct = product;
                        selectedIndexDish = x;
                    }
                }

                // The same number goes into both product dictionaries and products, so one
                // position means the same product in either combo. Combo positions match these
                // numbers only while the dictionary lists its entries in the order they were
                // added.
                productsForComboBox.Add(productName, x);
                productsForSourceTriggerComboBox.Add(productName, x);
                products.Add(x, product.Id);
                x++;
            }

            // Scale numbering starts at 1 because key 0 already holds the empty placeholder.
            var i = 1;
            var selectedScaleIndex = 0;

            foreach (var scale in from s in allScales where !s.Deleted select s)
            {
                // A missing name becomes an empty string, which equals the placeholder's name, so
                // such a scale is skipped by the check below.
                var scaleName = scale.NameLocal ?? "";
                // Skips a scale whose name is already listed, keeping names unique for the
                // name-keyed dictionaries built from scales.
                if (scales.Values.Any(v => v.Name.Equals(scaleName)))
                {
                    continue;
                }

                if (_autoAddingDish != null)
                {
                    if (_autoAddingDish.ScaleId.HasValue
                        && _autoAddingDish.ScaleId == scale.Id)
                    {
                        selectedScaleIndex = i;
                    }
                }

                scales.Add(i, (scale.Id, scaleName));
                i++;
            }


            // Binding the dictionary shows its keys (names) and uses its values (positions) as
            // SelectedValue; SuggestAppend with ListItems lets the user type part of a name to
            // find an entry.
            dishToAddComboBox.DataSource = new BindingSource(productsForComboBox, null);
            dishToAddComboBox.DisplayMember = "Key";
            dishToAddComboBox.ValueMember = "Value";
            dishToAddComboBox.DropDownStyle = ComboBoxStyle.DropDown;
            dishToAddComboBox.AutoCompleteMode = AutoCompleteMode.SuggestAppend;
            dishToAddComboBox.AutoCompleteSource = AutoCompleteSource.ListItems;

            sourceTriggerComboBox.DataSource = new BindingSource(productsForSourceTriggerComboBox, null);
            sourceTriggerComboBox.DisplayMember = "Key";
            sourceTriggerComboBox.ValueMember = "Value";
            sourceTriggerComboBox.DropDownStyle = ComboBoxStyle.DropDown;
            sourceTriggerComboBox.AutoCompleteMode = AutoCompleteMode.SuggestAppend;
            sourceTriggerComboBox.AutoCompleteSource = AutoCompleteSource.ListItems;
            // The trigger combo is bound to products by default but stays hidden until the type
            // handler rebinds and shows it for a dish or scale rule.
            sourceTriggerComboBox.Hide();

            // The code casts the selected position straight to AutoAddingDishTypes when loading
            // and saving, so each entry here must sit at the position equal to its enum value,
            // with the empty entry at 0.
            var autoAddingDishTypes = new Dictionary<string, int>
            {
                { "", 0 },
                { Resources.ForTheWholeOrder, (int)AutoAddingDishTypes.ForOrder },
                { Resources.ForDish, (int)AutoAddingDishTypes.ForDish },
                { Resources.ForScale, (int)AutoAddingDishTypes.ForScale }
            };

            typeComboBox.DataSource = new BindingSource(autoAddingDishTypes, null);
            typeComboBox.DisplayMember = "Key";
            typeComboBox.ValueMember = "Value";

            if (_autoAddingDish != null)
            {
                // Skips the SelectedIndexChanged raised by this assignment, so that the handler
                // does not rebuild the size list set up below from the stored rule.
                skipNextSizeRebuild = selectedIndexDish != dishToAddComboBox.SelectedIndex;
                // Set before the type, so the size list built below is not replaced when later
                // events fire.
                dishToAddComboBox.SelectedIndex = selectedIndexDish;
                // Amount is written with its default ToString, which uses the current culture; the
                // key filter and decimal.Parse on save expect the same culture's format.
                amountTextBox.Text = _autoAddingDish.Amount.ToString();
                // This assignment raises typeComboBox_SelectedIndexChanged, which shows and
                // rebinds the trigger controls; the branches below then bind again and restore the
                // stored trigger.
                typeComboBox.SelectedIndex = (int)_autoAddingDish.Type;
                // Sizes are offered only for a dish with more than one size, matching the save
                // rule that leaves AddingDishSizeId null otherwise.
                if (searchingProduct != null && searchingProduct.ProductSizes != null && searchingProduct.ProductSizes.Count() > 1)
                {
                    Dictionary<string, System.Guid> dict = new Dictionary<string, System.Guid>();
                    var selectedSizeIndex = 0;

                    var index = 0;
                    foreach (var productSize in searchingProduct.ProductSizes)
                    {
                        // The stored size is found by id while counting positions over the dish's
                        // sizes.
                        if (productSize.Id == _autoAddingDish.AddingDishSizeId)
                        {
                            selectedSizeIndex = index;
                        }
                        index++;
                        // Size names are the dictionary keys, so a repeated name keeps only its
                        // first id.
                        if (!dict.ContainsKey(productSize.NameLocal))
                        {
                            dict.Add(productSize.NameLocal, productSize.Id);
                        }
                    }

                    sizeComboBox.DataSource = new BindingSource(dict, null);
                    sizeComboBox.DisplayMember = "Key";
                    sizeComboBox.ValueMember = "Value";
                    sizeComboBox.DropDownStyle = ComboBoxStyle.DropDown;
                    sizeComboBox.AutoCompleteMode = AutoCompleteMode.SuggestAppend;
                    sizeComboBox.AutoCompleteSource = AutoCompleteSource.ListItems;
                    // Shows the stored size; the combo and label were hidden at the start of Load.
                    sizeComboBox.SelectedIndex = selectedSizeIndex;
                    sizeComboBox.Show();
                    sizeLabel.Show();
                }        

                // The trigger list is bound again so the stored trigger dish position can be
                // selected; that selection raises the trigger handler, which builds the
                // trigger-size list.
                if (_autoAddingDish.Type == AutoAddingDishTypes.ForDish)
                {
                    sourceTriggerComboBox.DataSource = new BindingSource(productsForSourceTriggerComboBox, null);
                    sourceTriggerComboBox.DisplayMember = "Key";
                    sourceTriggerComboBox.ValueMember = "Value";
                    sourceTriggerComboBox.DropDownStyle = ComboBoxStyle.DropDown;
                    sourceTriggerComboBox.AutoCompleteMode = AutoCompleteMode.SuggestAppend;
                    sourceTriggerComboBox.AutoCompleteSource = AutoCompleteSource.ListItems;
                    sourceTriggerComboBox.SelectedIndex = selectedTriggerDishIndex;
                    // Restores the every-dish flag together with the trigger dish.
                    forEveryDishCheckBox.Checked = (bool)_autoAddingDish.ForEveryDish;
                    sourceTriggerLabel.Show();
                    sourceTriggerComboBox.Show();
                    forEveryDishCheckBox.Show();
                }
                else if (_autoAddingDish.Type == AutoAddingDishTypes.ForScale)
                {
                    // For a scale rule the trigger combo lists scales, so the label caption is
                    // switched.
                    sourceTriggerLabel.Text = Resources.Scale;

                    // Rebinds to scale names with their positions as values; selectedScaleIndex
                    // was counted with the same numbering.
                    sourceTriggerComboBox.DataSource = new BindingSource(scales.ToDictionary(x => x.Value.Name, x => x.Key), null);
                    sourceTriggerComboBox.DisplayMember = "Key";
                    sourceTriggerComboBox.ValueMember = "Value";
                    sourceTriggerComboBox.DropDownStyle = ComboBoxStyle.DropDown;
                    sourceTriggerComboBox.AutoCompleteMode = AutoCompleteMode.SuggestAppend;
                    sourceTriggerComboBox.AutoCompleteSource = AutoCompleteSource.ListItems;
                    sourceTriggerComboBox.SelectedIndex = selectedScaleIndex;
                    // A missing ForEveryDish is shown as unchecked here.
                    forEveryDishCheckBox.Checked = _autoAddingDish.ForEveryDish != null ? (bool)_autoAddingDish.ForEveryDish : false;
                    sourceTriggerLabel.Show();
                    sourceTriggerComboBox.Show();
                    forEveryDishCheckBox.Show();
                }

                // DishSizeId selecting
                if (_autoAddingDish.DishSizeId != null)
                {
                    // A stored trigger size means the size controls must be visible, because the
                    // save step reads the trigger size only while forAllSizesCheckBox is visible.
                    toDishSizeLabel.Show();
                    toDishSizeComboBox.Show();
                    forAllSizesCheckBox.Show();
                    // Sizes come from the trigger dish when DishId is set, otherwise from the
                    // rule's scale via GetSizes, matching how the trigger handler fills the list
                    // for each type.
                    IEnumerable <ProductSize> productSizes = _autoAddingDish.DishId != null
                        ? allProducts.First(x => x.Id == _autoAddingDish.DishId).ProductSizes
                        : allScales.FirstOrDefault(x => x.Id == _autoAddingDish.ScaleId).GetSizes();
                    Dictionary<string, System.Guid> dict = new Dictionary<string, System.Guid>();

                    var selectedSizeIndex = 0;
                    var index = 0;

                    foreach (var productSize in productSizes)
                    {
                        if (productSize.Id == _autoAddingDish.DishSizeId)
                        {
                            selectedSizeIndex = index;
                        }
                        index++;
                        if (!dict.ContainsKey(productSize.NameLocal))
                        {
                            dict.Add(productSize.NameLocal, productSize.Id);
                        }
                    }

                    // This rebuilds the list the trigger handler already made, so the stored size
                    // can be selected at its counted position.
                    toDishSizeComboBox.DataSource = new BindingSource(dict, null);
                    toDishSizeComboBox.DisplayMember = "Key";
                    toDishSizeComboBox.ValueMember = "Value";
                    toDishSizeComboBox.DropDownStyle = ComboBoxStyle.DropDown;
                    toDishSizeComboBox.AutoCompleteMode = AutoCompleteMode.SuggestAppend;
                    toDishSizeComboBox.AutoCompleteSource = AutoCompleteSource.ListItems;
                    toDishSizeComboBox.SelectedIndex = selectedSizeIndex;
                }
                else
                {
                    // No stored trigger size means all sizes; checking the box raises
                    // forAllSizesCheckBox_CheckedChanged, which disables the size combo.
                    forAllSizesCheckBox.Checked = true;
                }
            }
        }

        /// <summary>
        /// Processing code at the stage of pressing the save button
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SaveButton_Click(object sender, EventArgs e)
        {
            // Stays unassigned until validation passes; it then refers either to the stored rule
            // being edited or to a new rule already added to the list.
            SKAutoAddingDish autoAddingDish;

            // Validation
            if (dishToAddComboBox.SelectedIndex <= 0)
            {
                MessageBox.Show(Resources.DishNotSpecified);
                return;
            }

            // decimal.Parse uses the current culture; with a comma decimal separator the default
            // "0,000" parses as 0 and is rejected here.
            if (string.IsNullOrEmpty(amountTextBox.Text)
                || decimal.Parse(amountTextBox.Text) == 0)
            {
                MessageBox.Show(Resources.AmountNotSpecified);
                return;
            }

            // The checks run in order and stop at the first failure, so only one message is shown
            // per click.
            if (typeComboBox.SelectedIndex <= 0)
            {
                MessageBox.Show(Resources.TypeNotSpecified);
                return;
            }

            // Type positions equal enum values, so comparing SelectedIndex with the enum tells
            // which trigger the rule needs.
            if (typeComboBox.SelectedIndex == (int)AutoAddingDishTypes.ForDish && sourceTriggerComboBox.SelectedIndex <= 0)
            {
                MessageBox.Show(Resources.DishNotSpecified);
                return;
            }

            if (typeComboBox.SelectedIndex == (int)AutoAddingDishTypes.ForScale && sourceTriggerComboBox.SelectedIndex <= 0)
            {
                MessageBox.Show(Resources.ScaleNotSpecified);
                return;
            }

            // Create new AutoAddingDish or find initialized AutoAddingDish
            GeneralSettingsControl.GeneralSettings.AutoAddingDishes ??= new List<SKAutoAddingDish>();

            // The next id is one above the largest existing id, or 1 for an empty list; with ids 1
            // and 4 present, a new rule gets 5.
            var newId = GeneralSettingsControl.GeneralSettings.AutoAddingDishes?.Count > 0 ? GeneralSettingsControl.GeneralSettings.AutoAddingDishes?.Max(x => x.Id) + 1 : 1;

            if (_autoAddingDish != null)
            {
                // The edited rule is found again by id in the settings list and updated there, so
                // the saved list holds the changes.
                autoAddingDish = GeneralSettingsControl.GeneralSettings.AutoAddingDishes.First(x => x.Id == _autoAddingDish.Id);
            }
            else
            {
                // Only a new rule is appended; editing never adds a second entry.
                autoAddingDish = new SKAutoAddingDish { Id = (int)newId };
                GeneralSettingsControl.GeneralSettings.AutoAddingDishes.Add(autoAddingDish);
            }

            // Save the autoAddingDish
            autoAddingDish.AddingDishId = products[dishToAddComboBox.SelectedIndex];
            // The product is looked up again to decide whether a dish size must be stored.
            var product = allProducts.FirstOrDefault(x => x.Id == autoAddingDish.AddingDishId);
            if (product != null && product.ProductSizes != null && product.ProductSizes.Count() > 1)
            {
                // The selected value is the size id bound at Load or by the dish handler, read
                // back through its string form.
                autoAddingDish.AddingDishSizeId = System.Guid.Parse(sizeComboBox.SelectedValue.ToString());
            }
            else
            {
                autoAddingDish.AddingDishSizeId = null;
            }

            // Casting the position is valid only because the type entries sit at positions equal
            // to their enum values.
            autoAddingDish.Type = (AutoAddingDishTypes)typeComboBox.SelectedIndex;

            // Position 0 means no trigger; the type handler forces this for any type other than
            // dish or scale, so such rules save with no trigger dish and no every-dish flag.
            if (sourceTriggerComboBox.SelectedIndex != 0)
            {
                if (autoAddingDish.Type == AutoAddingDishTypes.ForScale)
                {
                    // The scales map turns the scale position into its id; DishId is cleared so
                    // the rule points only at a scale.
                    autoAddingDish.ScaleId = scales[sourceTriggerComboBox.SelectedIndex].Id;
                    autoAddingDish.DishId = null;
                }
                else
                {
                    // For a dish trigger the position is mapped through products, the same
                    // numbering as the dish-to-add combo.
                    autoAddingDish.DishId = products[sourceTriggerComboBox.SelectedIndex];
                }

                autoAddingDish.ForEveryDish = forEveryDishCheckBox.Checked;
            }
            else
            {
                autoAddingDish.DishId = null;
                autoAddingDish.ForEveryDish = null;
            }

            // Parsed again with the current culture; validation above has already rejected empty
            // or zero amounts.
            autoAddingDish.Amount = decimal.Parse(amountTextBox.Text);
            // The trigger size is written only while the size controls are shown; otherwise it
            // is cleared.
            if (forAllSizesCheckBox.Visible)
            {
                autoAddingDish.DishSizeId = forAllSizesCheckBox.Checked? null: System.Guid.Parse(toDishSizeComboBox.SelectedValue.ToString());
            }
            else
            {
                autoAddingDish.DishSizeId = null;
            }

            // Marks the rule with the order context the settings control is showing.
            autoAddingDish.Inside = GeneralSettingsControl.IsInsideOrderType;

            // Settings are written before the form closes, so closing never discards a validated
            // save.
            GeneralSettingsControl.SaveSettings();
            Close();
        }

        /// <summary>
        /// Process code for processing key presses in the amount text field
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void amountTextBox_KeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e)
        {
            // Only one comma may be typed: a second is swallowed. For text "12,5", another comma
            // is ignored while digits still go in.
            if (e.KeyChar == ',')
            {
                if (amountTextBox.Text.Contains(","))
                {
                    e.Handled = true;
                }
            }
            else if (!char.IsDigit(e.KeyChar) && !char.IsControl(e.KeyChar))
            {
                // Anything else that is neither a digit nor a control key (such as Backspace) is
                // swallowed, so only digits and one comma can be typed.
                e.Handled = true;
            }
        }

        /// <summary>
        /// Processing code when selecting a different value in the drop-down list of the automatic dish adding type
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void typeComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The caption is reset first, so leaving the scale type restores the dish caption.
            sourceTriggerLabel.Text = Resources.ToDishLabel;
            if (typeComboBox.SelectedIndex == (int)AutoAddingDishTypes.ForDish)
            {
                sourceTriggerLabel.Show();
                sourceTriggerComboBox.Show();
                forEveryDishCheckBox.Show();

                // Rebinding to the product dictionary replaces the scale list from a previous
                // scale selection; the combo's selection then changes, and the trigger handler
                // refreshes the size controls.
                sourceTriggerComboBox.DataSource = new BindingSource(productsForSourceTriggerComboBox, null);
                sourceTriggerComboBox.DisplayMember = "Key";
                sourceTriggerComboBox.ValueMember = "Value";
                sourceTriggerComboBox.DropDownStyle = ComboBoxStyle.DropDown;
                sourceTriggerComboBox.AutoCompleteMode = AutoCompleteMode.SuggestAppend;
                sourceTriggerComboBox.AutoCompleteSource = AutoCompleteSource.ListItems;
            }
            else if (typeComboBox.SelectedIndex == (int)AutoAddingDishTypes.ForScale)
            {
                // The scale caption replaces the reset dish caption from above.
                sourceTriggerLabel.Text = Resources.ToScale;

                // Built from scales, so each name maps to the position that SaveButton_Click looks
                // up in scales.
                var scalesForComboBox = scales.ToDictionary(x => x.Value.Name, x => x.Key);
                sourceTriggerComboBox.DataSource = new BindingSource(scalesForComboBox, null);
                sourceTriggerComboBox.DisplayMember = "Key";
                sourceTriggerComboBox.ValueMember = "Value";
                sourceTriggerComboBox.DropDownStyle = ComboBoxStyle.DropDown;
                sourceTriggerComboBox.AutoCompleteMode = AutoCompleteMode.SuggestAppend;
                sourceTriggerComboBox.AutoCompleteSource = AutoCompleteSource.ListItems;

                sourceTriggerLabel.Show();
                sourceTriggerComboBox.Show();

                // A scale rule starts with the every-dish box checked; Load overrides it with the
                // stored flag when editing.
                forEveryDishCheckBox.Checked = true;
                forEveryDishCheckBox.Show();
            }
            else
            {
                // Selecting the empty entry raises the trigger handler, which hides the size
                // controls, and makes the save step clear DishId and ForEveryDish.
                sourceTriggerComboBox.SelectedIndex = 0;
                sourceTriggerLabel.Hide();
                sourceTriggerComboBox.Hide();

                forEveryDishCheckBox.Checked = false;
                forEveryDishCheckBox.Hide();
            }
        }

        /// <summary>
        /// Processing code when selecting a different value in the drop-down list of the dish to add
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void dishToAddComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The flag is consumed by the first event after it is set, so only that one change is
            // ignored and later changes rebuild sizes as usual.
            if (skipNextSizeRebuild)
            {
                skipNextSizeRebuild = false;
                return;
            }
            // Position 0 is the empty entry and has no key in products, so it returns before the
            // lookup below.
            if (dishToAddComboBox.SelectedIndex == 0)
            {
                sizeComboBox.Hide();
                sizeLabel.Hide();
                return;
            }

            sizeComboBox.Show();
            sizeLabel.Show();

            // Both steps map the position to an id and then to the loaded product.
            var dishGuid = products[dishToAddComboBox.SelectedIndex];
            Product dish = allProducts.FirstOrDefault(x => x.Id == dishGuid);

            // Single-size dishes hide the size combo, matching the save step, which stores no size
            // for them.
            if (dish != null && dish.ProductSizes != null && dish.ProductSizes.Count() > 1)
            {
                try
                {
                    Dictionary<string, System.Guid> dict = new Dictionary<string, System.Guid>();
                    foreach (var row in dish.ProductSizes)
                    {
                        // A repeated size name is skipped because the name is the dictionary key.
                        if (!dict.ContainsKey(row.NameLocal))
                        {
                            dict.Add(row.NameLocal, row.Id);
                        }
                    }

                    sizeComboBox.DataSource = new BindingSource(dict, null);
                    sizeComboBox.DisplayMember = "Key";
                    sizeComboBox.ValueMember = "Value";
                    sizeComboBox.DropDownStyle = ComboBoxStyle.DropDown;
                    sizeComboBox.AutoCompleteMode = AutoCompleteMode.SuggestAppend;
                    sizeComboBox.AutoCompleteSource = AutoCompleteSource.ListItems;

                }
                catch (Exception)
                {
                    // If building the list fails, the size controls are hidden.
                    sizeComboBox.Hide();
                    sizeLabel.Hide();
                }
            }
            else
            {
                sizeComboBox.Hide();
                sizeLabel.Hide();
            }
        }

        /// <summary>
        /// Processing code when selecting a different value in the drop-down list of the source trigger
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void sourceTriggerComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            // With no trigger chosen, the size controls are hidden, so the save step stores no
            // trigger size.
            if (sourceTriggerComboBox.SelectedIndex == 0)
            {
                toDishSizeLabel.Hide();
                toDishSizeComboBox.Hide();
                forAllSizesCheckBox.Hide();
                return;
            } 
            
            // Position 3 is the scale type, so the trigger position is read through scales here
            // rather than products.
            if (typeComboBox.SelectedIndex == 3)
            {
                var scale = allScales.FirstOrDefault(x => x.Id == scales[sourceTriggerComboBox.SelectedIndex].Id);
                
                toDishSizeLabel.Show();
                toDishSizeComboBox.Show();
                forAllSizesCheckBox.Show();

                try
                {
                    // ToDictionary throws on a repeated size name; the catch then hides the size
                    // controls, and the rule is saved with no trigger size.
                    Dictionary<string, System.Guid> dict = scale.GetSizes()
                        .ToDictionary(productSize => productSize.NameLocal, productSize => productSize.Id);

                    toDishSizeComboBox.DataSource = new BindingSource(dict, null);
                    toDishSizeComboBox.DisplayMember = "Key";
                    toDishSizeComboBox.ValueMember = "Value";
                    toDishSizeComboBox.DropDownStyle = ComboBoxStyle.DropDown;
                    toDishSizeComboBox.AutoCompleteMode = AutoCompleteMode.SuggestAppend;
                    toDishSizeComboBox.AutoCompleteSource = AutoCompleteSource.ListItems;
                }
                catch (Exception)
                {
                    toDishSizeLabel.Hide();
                    toDishSizeComboBox.Hide();
                    forAllSizesCheckBox.Hide();
                }
            }
            else
            {
                // For a dish trigger, the position maps through products to the loaded product.
                var product = allProducts.FirstOrDefault(x => x.Id == products[sourceTriggerComboBox.SelectedIndex]);
                // Size controls are shown only for a trigger dish with more than one size;
                // otherwise they are hidden.
                if (product?.ProductSizes != null && product.ProductSizes.Count() > 1)
                {
                    toDishSizeLabel.Show();
                    toDishSizeComboBox.Show();
                    forAllSizesCheckBox.Show();

                    try
                    {
                        // Unlike the dish-to-add list, repeated size names are not skipped here:
                        // ToDictionary throws, and the catch hides the controls.
                        Dictionary<string, System.Guid> dict = product.ProductSizes.ToDictionary(productSize => productSize.NameLocal, productSize => productSize.Id);

                        toDishSizeComboBox.DataSource = new BindingSource(dict, null);
                        toDishSizeComboBox.DisplayMember = "Key";
                        toDishSizeComboBox.ValueMember = "Value";
                        toDishSizeComboBox.DropDownStyle = ComboBoxStyle.DropDown;
                        toDishSizeComboBox.AutoCompleteMode = AutoCompleteMode.SuggestAppend;
                        toDishSizeComboBox.AutoCompleteSource = AutoCompleteSource.ListItems;
                    }
                    catch (Exception)
                    {
                        toDishSizeLabel.Hide();
                        toDishSizeComboBox.Hide();
                        forAllSizesCheckBox.Hide();
                    }
                }
                else
                {
                    toDishSizeLabel.Hide();
                    toDishSizeComboBox.Hide();
                    forAllSizesCheckBox.Hide();
                }
            }
        }

        /// <summary>
        /// The size choice is disabled while "all sizes" is checked; the save step then writes a
        /// null trigger size instead of reading the combo.
        /// </summary>
        private void forAllSizesCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            toDishSizeComboBox.Enabled = !forAllSizesCheckBox.Checked;
        }
    }
}
