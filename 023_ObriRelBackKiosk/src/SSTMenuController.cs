/*
 * Edits a kiosk menu of product groups and products and keeps it in an HTTP plugin-storage
 * service, keyed by the company id read from this plugin's settings. The constructor reads that
 * registration before anything else, because every request URL or body carries its CompanyId.
 * LoadData fetches the saved menu, matches its ids against EntityManager entities and fills
 * Model.TreeItems. Add, delete, move and edit calls then change those tree items. SaveData turns
 * them back into HierarchyMenuItem records and posts them with a new revision time. Bulk changes
 * switch off list-change events and rebind the UI once at the end.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Web.Script.Serialization;
using System.Windows.Forms;
using Get.KioskData.Menu;
using ObriRel.Back.Kiosk.Data;
using ObriRel.Back.Kiosk.Properties;
using Newtonsoft.Json;
using Resto.Common.Plugins;
using Resto.Data;
using Resto.Framework.Data;
using Resto.Framework.Common;
using Resto.Framework.UI.Common;
using Resto.UI.Common;
using Resto.UI.Common.Helpers;

namespace ObriRel.Back.Kiosk
{
	/// <summary>
	/// Holds the editor state: Model is what the UI binds to, and ExternalHierarchy is the menu as
	/// last loaded or saved.
	/// </summary>
	internal class SSTMenuController : IExternalHierarchyEditorController
	{
		/// <summary>
		/// Used only by CheckRevisionDate, to read the revision stored in the local SSTMenu plugin
		/// setting.
		/// </summary>
		private static readonly JavaScriptSerializer serializer = new JavaScriptSerializer();
		private readonly IWin32Window form;
		/// <summary>
		/// Null until LoadData runs, so SaveData, which clears its Items, needs LoadData to have
		/// run first.
		/// </summary>
		public SSTHierarchy ExternalHierarchy;

		public ExternalHierarchyEditorModel Model { get; } =
			new ExternalHierarchyEditorModel();

		/// <summary>
		/// Serializes ExternalHierarchy, so it shows the state after the last load or save, not
		/// unsaved edits in Model.
		/// </summary>
		public string RawHierarchy => JsonConvert.SerializeObject(ExternalHierarchy, Formatting.Indented);

		/// <summary>
		/// The default instance is replaced straight away in the constructor.
		/// </summary>
		public SKRegistration SettingsFromPlugin = new SKRegistration();

		public SSTMenuController(IWin32Window form)
		{
			this.form = form;
			// If the registration can't be read, LoadSettingsFromPlugin shows a message and
			// throws, so the controller is never created.
			SettingsFromPlugin = LoadSettingsFromPlugin();
		}

		public bool AddSelectedProductsAndGroups(List<ProductTreeEntity> allSelectedItems)
		{
			// Switches off per-item notifications so the bound view refreshes once, at
			// ResetBindings, instead of once for each added item.
			Model.TreeItems.RaiseListChangedEvents = false;

			// Groups are added before products. A group only gets a ParentId if its parent group
			// is already in the tree, so a subgroup that comes before its parent in the selection
			// is added at root level.
			var groups = allSelectedItems.Where(e => e is ProductGroup).ToArray();
			foreach (var group in groups)
				CreateTreeItemAndAddToListByGroup((ProductGroup)group);

			// Each selected entity that is not a group is cast to Product.
			foreach (Product product in allSelectedItems.Where(e => e.NotIn(groups)))
				CreateTreeItemAndAddToListByProduct(product);

			Model.TreeItems.RaiseListChangedEvents = true;
			Model.TreeItems.ResetBindings();
			Model.IsChanged = true;

			return true;
		}

		public void SaveData(bool close)
		{
			// Rebuilds the flat item list in the current TreeItems order; SaveSettings then puts
			// groups in Order sequence.
			ExternalHierarchy.Items.Clear();
			foreach (var externalHierarchyTreeItem in Model.TreeItems)
				ExternalHierarchy.Items.Add(ExternalHierarchyTreeItemToMenuItem(externalHierarchyTreeItem));

			try
			{
				// A non-201 reply gives false, and this throw sends it to the error dialog.
				// IsChanged then stays true, which is how CanClose finds out that saving failed.
				if (!SaveSettings(ExternalHierarchy))
					throw new Exception();

				Model.IsChanged = false;

				if (close)
					Close();
			}
			catch (Exception e)
			{
				GuiUtil.ShowErrorMessage(form, e.Message, "An error has occurred while trying to save settings");
			}
		}

		public void LoadData()
		{
			ExternalHierarchy = LoadMenu();

			Model.TreeItems.RaiseListChangedEvents = false;
			if (ExternalHierarchy.Items.Count > 0)
			{
				// Groups are added before products. Each new group's Order is the count of
				// same-parent groups already present, so the saved sequence is rebuilt as 0, 1, 2
				// and so on.
				foreach (var externalHierarchyGroup in ExternalHierarchy.Items.Where(i => !i.IsProduct))
					CreateTreeItemAndAddToListByExternalGroup(externalHierarchyGroup);
			}

			foreach (var externalHierarchyProduct in ExternalHierarchy.Items.Where(i => i.IsProduct))
				CreateTreeItemAndAddToListByExternalProduct(externalHierarchyProduct);

			Model.TreeItems.RaiseListChangedEvents = true;
			Model.TreeItems.ResetBindings();

			// LoadMenu has already turned this into local time, or DateTime.MinValue when the
			// stored revision is null.
			Model.LastRevision = ExternalHierarchy.LastRevision;
			Model.IsChanged = false;
		}

		/// <summary>
		/// Sends a GET to the storage URL with org and data_type=SKMenu. The reply's RawData is
		/// itself a JSON string, so it is parsed a second time into SettingsMenu. An error reply
		/// with a body becomes an exception whose message is that body; any other failure gives an
		/// empty SettingsMenu.
		/// </summary>
		public SettingsMenu LoadSettings()
		{
			var uri =
				$"{Properties.Settings.Default.PluginStorageUrl}?org={SettingsFromPlugin.CompanyId}&data_type=SKMenu";
			var method = "GET";

			try
			{
				var response = (HttpWebResponse)ApiRequest(new Uri(uri), method).GetResponse();
				if (response.StatusCode == HttpStatusCode.OK)
				{
					var jsonSettings = JsonConvert.DeserializeObject<SettingsResponse>((new StreamReader(response.GetResponseStream())).ReadToEnd());
					return JsonConvert.DeserializeObject<SettingsMenu>(jsonSettings.RawData);
				}
			}
			catch (WebException webex)
			{
				if (webex.Response != null)
					throw new Exception((new StreamReader(webex.Response.GetResponseStream())).ReadToEnd());
			}

			return new SettingsMenu();
		}

		/// <summary>
		/// Takes the first non-deleted PluginSettings row for this plugin assembly and parses its
		/// raw value into setting controls. It then reads the Value of the first key containing
		/// "SKRegistration" as a TextBox and parses that as SKRegistration JSON. Any failure, such
		/// as no matching row, shows a message box and throws again.
		/// </summary>
		private SKRegistration LoadSettingsFromPlugin()
		{
			try
			{
				var settings = EntityManager.INSTANCE.GetAll<PluginSettings>();

				var jsonSettings = settings.FirstOrDefault(s => s.PluginKey == ConfigurationPlugin.AssemblyId && !s.Deleted)
					.RawValue;

				var settingSKRegistration = ((Resto.Common.Plugins.TextBox)PluginSettingsService.Deserialize(jsonSettings)
					.Where(c => c.Key.Contains("SKRegistration")).FirstOrDefault()).Value;

				return JsonConvert.DeserializeObject<SKRegistration>(settingSKRegistration);
			}
			catch (Exception ex)
			{
				MessageBox.Show(Resources.ErrorLoadingSettings + " " + ex.Message);
				throw new Exception(ex.StackTrace);
			}
		}

		/// <summary>
		/// Changes the given instance in place and returns it. Groups are sorted by Order and
		/// products follow in their current relative order, because OrderBy is stable. Example:
		/// [P1, G(2), G(0)] becomes [G(0), G(2), P1].
		/// </summary>
		public SSTHierarchy SortByOrders(SSTHierarchy Items)
		{
			var fromParent = Items.Items.Where(w => !w.IsProduct).OrderBy(o => o.Order).ToList();
			var fromProducts = Items.Items.Where(w => w.IsProduct).ToList();

			Items.Items.Clear();
			Items.Items.AddRange(fromParent);
			Items.Items.AddRange(fromProducts);

			return Items;
		}
		private bool SaveSettings(SSTHierarchy sstMenu)
		{
			// The revision is stamped with local time when saving.
			var menuData = new SettingsMenu(SortByOrders(sstMenu)) { LastRevision = DateTime.Now };
			var rawData = JsonConvert.SerializeObject(menuData);

			var uri = Properties.Settings.Default.PluginStorageUrl;
			var method = "POST";
			var parameters = new Dictionary<string, object>
			{
				{ "org", SettingsFromPlugin.CompanyId },
				{ "data_type", "SKMenu" },
				{ "raw_data", rawData },
			};

			try
			{
				// Only 201 Created counts as success; a 200 reply still returns false.
				using (var response = (HttpWebResponse)ApiRequest(new Uri(uri), method, parameters).GetResponse())
					if (response.StatusCode == HttpStatusCode.Created)
						return true;
			}
			catch (WebException webex)
			{
				if (webex.Response != null)
					throw new Exception((new StreamReader(webex.Response.GetResponseStream())).ReadToEnd());
			}

			return false;
		}

		/// <summary>
		/// Returns true only when the revision stored in the local SSTMenu setting is strictly
		/// later than the given one. A missing setting, a null revision on either side (.Value
		/// throws) or any other exception gives false.
		/// </summary>
		private bool CheckRevisionDate(DateTime? lastRevision)
		{
			try
			{
				var settings = EntityManager.INSTANCE.GetAll<PluginSettings>();
				EntityManager.INSTANCE.SaveEntities();
				var settingImported = settings
					.FirstOrDefault(s => s.PluginKey == ConfigurationPlugin.AssemblyId);

				if (settingImported != null)
				{
					var settingSSTMenu = PluginSettingsService.Deserialize(settingImported.RawValue)
						.FirstOrDefault(c => c.Key == "SSTMenu");

					if (settingSSTMenu != null)
					{
						var currentLastRevision = serializer.Deserialize<SettingsMenu>(((Resto.Common.Plugins.TextBox)settingSSTMenu).Value).LastRevision;

						return currentLastRevision.Value >
							   lastRevision.Value;
					}
				}
			}
			catch (Exception)
			{
			}

			return false;
		}

		/// <summary>
		/// Rebuilds the menu as a flat list: each group found by id, followed by its products that
		/// can be found. A group missing from EntityManager is skipped together with all of its
		/// products. On any error the message is shown and an empty hierarchy is returned, so
		/// LoadData goes on with no items.
		/// </summary>
		public SSTHierarchy LoadMenu()
		{
			try
			{
				var loadedSettings = LoadSettings();

				var loadedMenu = new List<ProductTreeEntity>();
				var loadedProducts = EntityManager.INSTANCE.GetAll<Product>();

				foreach (var group in loadedSettings.KioskHierarchy)
				{
					var currentMenuGroup = EntityManager.INSTANCE.Get<ProductGroup>(group.GroupId);

					if (currentMenuGroup != null)
					{
						loadedMenu.Add(currentMenuGroup);
						foreach (var productId in group.Products)
						{
							var currentMenuProduct = EntityManager.INSTANCE.Get<Product>(productId);
							if (currentMenuProduct != null)
								loadedMenu.Add(currentMenuProduct);
						}
					}
				}

				var tempMenu = new SSTHierarchy();
				tempMenu.AddTreeEntities(loadedMenu);
				// A null stored revision becomes DateTime.MinValue.
				tempMenu.LastRevision = loadedSettings.LastRevision?.ToLocalTime() ?? default(DateTime);
				return tempMenu;
			}
			catch (Exception e)
			{
				GuiUtil.ShowErrorMessage(form, e.Message, "An error has occurred while trying to load menu");
				return new SSTHierarchy();
			}
		}

		public void DeleteSelectedItems(IList<ExternalHierarchyTreeItem> selectedNodes)
		{
			if (selectedNodes == null || selectedNodes.Count == 0)
				return;

			if (GuiUtil.ShowYesNoMessageBox(form, Resources.ExternalHierarchyDeleteItem) != DialogResult.Yes)
				return;
			// Runs only after the user confirms with Yes.
			DeleteSelectedItemsWithNoRequest(selectedNodes);
		}

		public void Close()
			=> TabManager.INSTANCE.DeleteCurrentTab();

		/// <summary>
		/// Yes saves first and blocks closing if saving fails, No closes and drops the changes, and
		/// Cancel keeps the tab open.
		/// </summary>
		public bool CanClose()
		{
			if (!Model.IsChanged)
				return true;
			var messageBoxResult = GuiUtil.ShowMessageBox(form,
					Resources.ExternalHierarchySaveDataBeforeClose,
					Resto.UI.Common.Properties.Resources.SaveDataCaption,
					MessageBoxButtons.YesNoCancel,
					MessageBoxIcon.Question,
					MessageBoxDefaultButton.Button3);
			if (messageBoxResult == DialogResult.Yes)
			{
				// Если сохранить не получилось, то отменяем закрытие
				SaveData(false);
				return !Model.IsChanged;
			}
			else if (messageBoxResult == DialogResult.Cancel)
				return false;

			return true;
		}

		public void CloseWithoutSave()
		{
			// Only an explicit No keeps the tab open; any other answer drops the unsaved changes
			// and closes.
			if (GuiUtil.ShowYesNoMessageBox(form, Resources.ExternalHierarchyAllUnsavedDataWillBeDisposed) ==
				DialogResult.No)
				return;

			Model.IsChanged = false;
			Close();
		}

		/// <summary>
		/// Opens the matching nomenclature editor; other item types are ignored.
		/// </summary>
		public void EditNode(ExternalHierarchyTreeItem record)
		{
			switch (record)
			{
				case ExternalHierarchyTreeItemProduct _:
					NomenclatureEditorsInstance.Instance.OpenProductEditor(record.Id);
					break;
				case ExternalHierarchyTreeItemGroup _:
					NomenclatureEditorsInstance.Instance.OpenProductGroupEditor(record.Id);
					break;
			}
		}

		private void DeleteSelectedItemsWithNoRequest(IEnumerable<ExternalHierarchyTreeItem> selectedNodes)
		{
			Model.TreeItems.RaiseListChangedEvents = false;

			foreach (var externalHierarchyTreeItem in selectedNodes)
				DeleteItemsRecursive(externalHierarchyTreeItem);

			Model.TreeItems.RaiseListChangedEvents = true;

			Model.TreeItems.ResetBindings();
			Model.IsChanged = true;
		}

		/// <summary>
		/// Deletes depth-first, children before the node itself. The self-parent check stops
		/// endless recursion, and ToList takes a snapshot because the loop removes items from
		/// TreeItems. The Contains check covers a node that was also selected but was already
		/// removed through its parent.
		/// </summary>
		private void DeleteItemsRecursive(ExternalHierarchyTreeItem selectedNode)
		{
			foreach (var externalHierarchyChildItems in Model.TreeItems
							 .Where(i => i.ParentId == selectedNode.Id &&
										 i.Id != selectedNode.Id).ToList())
				DeleteItemsRecursive(externalHierarchyChildItems);

			if (!Model.TreeItems.Contains(selectedNode))
				return;

			Model.TreeItems.Remove(selectedNode);
		}

		/// <summary>
		/// ParentId is set to the saved PID only when the product has a parent in the nomenclature.
		/// Order counts the existing items whose ParentId equals the product's nomenclature parent.
		/// </summary>
		private void CreateTreeItemAndAddToListByExternalProduct(HierarchyMenuItem menuProduct)
		{
			var product = EntityManager.INSTANCE.Get<Product>(menuProduct.Id);

			var externalHierarchyTreeItemProduct =
				new ExternalHierarchyTreeItemProduct
				{
					Id = product.Id,
					FullName = string.IsNullOrEmpty(product.FullName)
						? product.NameLocal
						: product.FullName,
					ProductName = product.NameLocal,
					Order = GetAllItemsInFolderByParentId(product.ParentId).Count
				};

			if (product.ParentId != default(Guid))
				externalHierarchyTreeItemProduct.ParentId = menuProduct.PID;

			externalHierarchyTreeItemProduct.Product = product;

			Model.TreeItems.Add(externalHierarchyTreeItemProduct);
		}

		private void CreateTreeItemAndAddToListByExternalGroup(HierarchyMenuItem menuGroup)
		{
			var group = EntityManager.INSTANCE.Get<ProductGroup>(menuGroup.Id);

			var externalHierarchyTreeItemGroup =
				new ExternalHierarchyTreeItemGroup
				{
					Id = group.Id,
					FullName = group.Name.ToString()
				};

			// A group without a nomenclature parent stays at root even if the saved PID names a
			// parent.
			if (group.ParentId != default(Guid))
				externalHierarchyTreeItemGroup.ParentId = menuGroup.PID;

			int order = GetOrderedItemsOfCurrentGroup(externalHierarchyTreeItemGroup).Count;
			externalHierarchyTreeItemGroup.Order = order;

			externalHierarchyTreeItemGroup.Group = group;

			Model.TreeItems.Add(externalHierarchyTreeItemGroup);
		}

		private void CreateTreeItemAndAddToListByProduct(Product product)
		{
			// Skips products already in the tree, so adding the same product twice has no effect.
			if (Model.TreeItems.Any(i => i.Id == product.Id))
				return;

			var externalHierarchyTreeItemProduct =
				new ExternalHierarchyTreeItemProduct
				{
					Id = product.Id,
					FullName = string.IsNullOrEmpty(product.FullName)
						? product.NameLocal
						: product.FullName,
					ProductName = product.NameLocal,
					ParentId = product.ParentId,
					Product = product,
					Order = GetAllItemsInFolderByParentId(product.ParentId).Count
				};

			Model.TreeItems.Add(externalHierarchyTreeItemProduct);
		}

		private void CreateTreeItemAndAddToListByGroup(ProductGroup group)
		{
			if (Model.TreeItems.Any(i => i.Id == group.Id))
				return;

			var externalHierarchyTreeItemGroup =
				new ExternalHierarchyTreeItemGroup
				{
					Id = group.Id,
					FullName = group.Name.ToString(),
					Group = group
				};

			// Links to the parent group only if that group is already in the tree; otherwise the
			// new group is added at root level.
			if (Model.TreeItems.Any(i => i.Id == group.ParentId))
				externalHierarchyTreeItemGroup.ParentId = group.ParentId;

			// Puts the group after its siblings: with root groups at Order 0 and 1, a new root
			// group gets 2.
			int order = GetOrderedItemsOfCurrentGroup(externalHierarchyTreeItemGroup).Count;
			externalHierarchyTreeItemGroup.Order = order;

			Model.TreeItems.Add(externalHierarchyTreeItemGroup);
		}

		private IList<ExternalHierarchyTreeItem> GetAllItemsInFolderByParentId(Guid? parentId)
		{
			return Model.TreeItems
				.Where(i => i.ParentId == parentId)
				.OrderBy(i => i.Order).ToList();
		}

		/// <summary>
		/// Copies the parent link for both item kinds. Groups take their Id from the tree item,
		/// while products take Id, Name and Code from the linked Product entity.
		/// </summary>
		public HierarchyMenuItem ExternalHierarchyTreeItemToMenuItem(ExternalHierarchyTreeItem src)
		{
			var hierarchyMenuItem = new HierarchyMenuItem()
			{ PID = src.ParentId };
			switch (src)
			{
				case ExternalHierarchyTreeItemGroup _:
					hierarchyMenuItem.Id = ((ExternalHierarchyTreeItemGroup)src).Id;
					hierarchyMenuItem.Name = (((ExternalHierarchyTreeItemGroup)src).Group.Name).ToString();
					hierarchyMenuItem.IsProduct = false;
					hierarchyMenuItem.Order = ((ExternalHierarchyTreeItemGroup)src).Order;
					break;
				case ExternalHierarchyTreeItemProduct _:
					hierarchyMenuItem.Id = ((ExternalHierarchyTreeItemProduct)src).Product.Id;
					hierarchyMenuItem.Name = (((ExternalHierarchyTreeItemProduct)src).Product.Name).ToString();
					hierarchyMenuItem.Code = (((ExternalHierarchyTreeItemProduct)src).Product.Num);
					hierarchyMenuItem.Order = ((ExternalHierarchyTreeItemProduct)src).Order;
					break;
			}

			return hierarchyMenuItem;
		}

		/// <summary>
		/// Siblings are items of the same runtime type with the same parent, so groups and products
		/// are ordered separately.
		/// </summary>
		private List<ExternalHierarchyTreeItem> GetOrderedItemsOfCurrentGroup(ExternalHierarchyTreeItem selectedNode)
		{
			return Model.TreeItems
				.Where(i => i.GetType() == selectedNode.GetType() && i.ParentId == selectedNode.ParentId)
				.OrderBy(i => i.Order).ToList();
		}

		public void MoveNodeDown(ExternalHierarchyTreeItem selectedNode)
		{
			if (selectedNode == null)
				return;

			var itemsInCurrentParent = GetOrderedItemsOfCurrentGroup(selectedNode);

			var currentIndex = itemsInCurrentParent.IndexOf(selectedNode);

			// The items are numbered 0..n-1 first, so gaps or duplicate Order values can't break
			// the swap. Example: orders [0,3,3] with index 1 become [0,1,2], then 2 and 1.
			// IsChanged is set even when the node is already last.
			if (currentIndex != itemsInCurrentParent.Count - 1)
			{
				for (var i = 0; i < itemsInCurrentParent.Count; i++)
					itemsInCurrentParent[i].Order = i;
				itemsInCurrentParent[currentIndex].Order++;
				itemsInCurrentParent[currentIndex + 1].Order--;
			}

			Model.IsChanged = true;
		}

		public void MoveNodeUp(ExternalHierarchyTreeItem selectedNode)
		{
			if (selectedNode == null)
				return;

			var itemsInCurrentParent = GetOrderedItemsOfCurrentGroup(selectedNode);

			var currentIndex = itemsInCurrentParent.IndexOf(selectedNode);

			// Mirrors MoveNodeDown: renumber, then swap with the previous sibling; nothing moves
			// when the node is already first.
			if (currentIndex != 0)
			{
				for (var i = 0; i < itemsInCurrentParent.Count; i++)
					itemsInCurrentParent[i].Order = i;
				itemsInCurrentParent[currentIndex].Order--;
				itemsInCurrentParent[currentIndex - 1].Order++;
			}

			Model.IsChanged = true;
		}

		/// <summary>
		/// Builds a JSON request. With parameters left null the JSON text is "null", so no body is
		/// written (GET). Otherwise the UTF-8 body is written here, before the caller calls
		/// GetResponse.
		/// </summary>
		private static HttpWebRequest ApiRequest(
			Uri uriWithQuery, string method,
			object parameters = null)
		{
			var request = (HttpWebRequest)WebRequest.Create(uriWithQuery);
			request.Method = method;
			request.ContentType = "application/json";
			var jsonDataBytes = JsonConvert.SerializeObject(parameters);
			if (jsonDataBytes != "null")
			{
				byte[] data = Encoding.UTF8.GetBytes(jsonDataBytes);
				using (var stream = request.GetRequestStream())
					stream.Write(data, 0, data.Length);
			}
			return request;
		}
	}
}
