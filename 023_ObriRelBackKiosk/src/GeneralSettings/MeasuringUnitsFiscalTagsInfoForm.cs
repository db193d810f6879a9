/*
 * Assigns an integer fiscal tag to a measuring unit and stores it in the general settings list. On
 * load the combo box gets either the one unit passed in for editing, with the combo disabled, or
 * the names of non-deleted units that have no tag entry yet. If no names remain, the form shows a
 * message and closes. Save parses the tag, updates the matching entry or appends a new one, then
 * saves the settings and closes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Get.KioskData.Menu;
using ObriRel.Back.Kiosk.GeneralSettings;
using Resto.Data;
using Resto.Framework.Data;

namespace ObriRel.Back.Kiosk.GeneralSettings
{
	public partial class MeasuringUnitsFiscalTagsInfoForm : Form
	{
		private MeasuringUnitFiscalTagDTO _changingMeasureUnit;

		private List<string> _muForComboBox = new List<string>();

		private List<MeasuringUnitFiscalTagDTO> _addedMuInList = GeneralSettingsControl.GeneralSettings.MeasuringUnitsFiscalTags.Entities;

		private List<MeasureUnit> _measureUnits;

		public MeasuringUnitsFiscalTagsInfoForm(MeasuringUnitFiscalTagDTO changeingMeasureUnit = null)
		{
			_changingMeasureUnit = changeingMeasureUnit;
			InitializeComponent();
		}

		private void MeasuringUnitsFiscalTagsInfoForm_Load(object sender, EventArgs e)
		{
			Text = "Добавить меру количества предмета расчета";
			_measureUnits = EntityManager.INSTANCE.GetAll<MeasureUnit>().ToList();
			if (_changingMeasureUnit != null)
			{
				_muForComboBox.Add(_changingMeasureUnit.UnitName);
				tagTextBox.Text = _changingMeasureUnit.Tag.ToString();
				dishToAddComboBox.Enabled = false;
			}
			else
			{
				foreach (MeasureUnit item in from x in _measureUnits
					where !x.Deleted
					select x)
				{
					string muName = item.NameLocal ?? "";
					// Null names become "". A name is skipped if it is already offered or already
					// has an entry, so two units both named "kg" give one item.
					if (!_muForComboBox.Contains(muName) && _addedMuInList.All((MeasuringUnitFiscalTagDTO u) => u.UnitName != muName))
					{
						_muForComboBox.Add(muName);
					}
				}
				tagTextBox.Text = "0";
			}
			// Returning here stops the code below from binding an empty list and setting
			// SelectedIndex to 0, which would throw.
			if (_muForComboBox?.Count < 1)
			{
				MessageBox.Show("Все единицы измерения добавлены в список");
				Close();
				return;
			}
			dishToAddComboBox.DataSource = new BindingSource(_muForComboBox, null);
			dishToAddComboBox.DropDownStyle = ComboBoxStyle.DropDown;
			dishToAddComboBox.AutoCompleteMode = AutoCompleteMode.SuggestAppend;
			dishToAddComboBox.AutoCompleteSource = AutoCompleteSource.ListItems;
			dishToAddComboBox.SelectedIndex = 0;
		}

		private void SaveButton_Click(object sender, EventArgs e)
		{
			if (dishToAddComboBox.SelectedIndex == -1)
			{
				MessageBox.Show("Не выбрана единица измерения.");
				return;
			}
			if (string.IsNullOrWhiteSpace(tagTextBox.Text) || !int.TryParse(tagTextBox.Text, out var tag))
			{
				MessageBox.Show("Тег должен быть числом.");
				return;
			}
			// The combo is bound to this same list, so the selected index picks the matching name.
			string selectedMuName = _muForComboBox[dishToAddComboBox.SelectedIndex];
			MeasuringUnitFiscalTagDTO existingMeasureUnit = _addedMuInList.FirstOrDefault((MeasuringUnitFiscalTagDTO x) => x.UnitName == selectedMuName);
			// In edit mode the name is already in the list, so only its tag changes.
			if (existingMeasureUnit == null)
			{
				existingMeasureUnit = new MeasuringUnitFiscalTagDTO(selectedMuName, tag);
				_addedMuInList.Add(existingMeasureUnit);
			}
			else
			{
				existingMeasureUnit.Tag = tag;
			}
			GeneralSettingsControl.SaveSettings();
			Close();
		}

		private void tagTextBox_KeyPress(object sender, KeyPressEventArgs e)
		{
			// Only digits and backspace are typed in. Pasted text, or digits beyond the int range
			// such as "99999999999", still reach the box and are rejected by the TryParse in
			// SaveButton_Click.
			if (!char.IsDigit(e.KeyChar) && e.KeyChar != '\b')
			{
				e.Handled = true;
			}
		}
	}
}
