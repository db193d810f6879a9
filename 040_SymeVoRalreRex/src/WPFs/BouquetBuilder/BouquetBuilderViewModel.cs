/*
 * Drives a window that builds a bouquet from menu products, either creating a new bouquet product
 * or editing a stored one, then printing its info. The product list (ProductItems, shown through
 * FilteredProducts) is rebuilt by Refresh whenever the user opens a folder, goes Back or searches.
 * The filter callback FilterProducts also starts searches and can swap the list for search
 * results. Chosen products go into BouquetItems, whose change events keep ResultSum equal to the
 * sum of the items' FullPrice. CreateAndPrint checks settings, then either updates the existing
 * product through UpdateProduct or creates a product and assembly chart, saves it to FlowerShopDb
 * and prints, while static fields hold search state shared by all instances.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using Resto.Front.Api;
using Resto.Front.Api.Data.View;
using Resto.Front.Api.UI;
using SymeVo.RalreRex.Api;
using SymeVo.RalreRex.DB;
using SymeVo.RalreRex.DTOs;
using SymeVo.RalreRex.Enums;
using SymeVo.RalreRex.Extensions;
using SymeVo.RalreRex.Handlers;
using SymeVo.RalreRex.Helpers;
using SymeVo.RalreRex.Properties;
using SymeVo.RalreRex.Resources;
using SymeVo.RalreRex.WPFs.Abstractions;
using SymeVo.RalreRex.WPFs.Bouquets;
using SymeVo.RalreRex.WPFs.Enums;

namespace SymeVo.RalreRex.WPFs.BouquetBuilder
{
    internal partial class BouquetBuilderViewModel : IBaseViewModel, INotifyPropertyChanged
    {
        private delegate void WaitLoad(string message);

        private event WaitLoad OnLoadWait;

        /// <summary>
        /// Placeholder shown in the name box. OnTextBoxBouquetNameClick clears it on click, and
        /// CreateAndPrint replaces an exact copy of it with the configured default name before
        /// saving.
        /// </summary>
        private const string DefaultBouquetName = "Введите название букета";
        private readonly IViewManager _viewManager;
        /// <summary>
        /// Picks the create or update path, both in the constructor and in CreateAndPrint.
        /// </summary>
        private readonly BouquetBuilderViewState _bouquetBuilderViewState;
        /// <summary>
        /// Text of the last search that found products, paired with a success flag. While the
        /// search text is unchanged, FilterProducts uses it to accept items without searching
        /// again. Because it is static, all instances share it.
        /// </summary>
        private static KeyValuePair<string, bool> _searchCompleted = new KeyValuePair<string, bool>(string.Empty, false);
        /// <summary>
        /// True while ProductItems shows the normal menu. TryGetProducts sets it to false after
        /// replacing the list with search results, and FilterProducts then reloads the menu once
        /// when the search text becomes short again.
        /// </summary>
        private static bool _productsAndGroupsUpdated = true;
        /// <summary>
        /// Set only while Refresh rebuilds the list and its view, so FilterProducts accepts every
        /// item then instead of starting a search mid-rebuild.
        /// </summary>
        private static bool _isRefresh;
        private ObservableCollection<BouquetBuilderModel> _bouquetItems;
        private BouquetBuilderModel _selectedBouquetItem;
        /// <summary>
        /// The bouquet being edited; set only in the update case and read by UpdateProduct for its
        /// Id.
        /// </summary>
        private BouquetModel _selectedBouquetModel;
        private ObservableCollection<ProductAndGroupItem> _productItems;
        private ProductAndGroupItem _selectedProductAndGroupItem;
        private string _searchItemName;
        private ICollectionView _filteredProducts;
        private string _searchText;
        private string _bouquetName = DefaultBouquetName;
        private decimal _resultSum;

        /// <inheritdoc cref="IBaseViewModel.MinimizeWindow"/>
        public event Action MinimizeWindow;

        /// <inheritdoc cref="IBaseViewModel.NormalizeWindow"/>
        public event Action NormalizeWindow;
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Commands must be created before Refresh, because the ProductItems setter casts
        /// BackCommand to raise CanExecuteChanged. BouquetItems and its CollectionChanged handler
        /// must exist before stored items are loaded, so that each loaded item is wired up and
        /// ResultSum is computed. In the update case selectedBouquet must be non-null, since its Id
        /// is read when the stored items are loaded.
        /// </summary>
        public BouquetBuilderViewModel(IViewManager viewManager, BouquetBuilderViewState bouquetBuilderViewState,
            BouquetModel selectedBouquet = null)
        {
            _viewManager = viewManager;
            _bouquetBuilderViewState = bouquetBuilderViewState;

            CreateAndPrintCommand = new RelayCommand(CreateAndPrint);
            BackCommand = new RelayCommand(Back, CanExecuteBack);
            CloseCommand = new RelayCommand(Close);
            SetNameCommand = new RelayCommand(SetName);
            RemoveCommand = new RelayCommand(Remove);
            ItemClickCommand = new RelayCommand(OnProductsItemClicked);
            TextBoxBouquetProductAmountClickCommand = new RelayCommand(OnTextBoxBouquetProductAmountClick);
            TextBoxBouquetNameClickCommand = new RelayCommand(OnTextBoxBouquetNameClick);
            DeleteBouquetProductButtonCommand = new RelayCommand(DeleteBouquetItem);

            Refresh();

            BouquetItems = new ObservableCollection<BouquetBuilderModel>();
            BouquetItems.CollectionChanged += OnResultSumChanged;

            switch (bouquetBuilderViewState)
            {
                case BouquetBuilderViewState.CreateBouquet:
                    break;

                case BouquetBuilderViewState.UpdateBouquet:
                    BouquetName = selectedBouquet?.Name;
                    GetExistedBouquetItemsFromDb(selectedBouquet);
                    _selectedBouquetModel = selectedBouquet;
                    break;

                default:
                    throw new ArgumentOutOfRangeException(nameof(bouquetBuilderViewState), bouquetBuilderViewState, null);
            }
        }
        #region Commands
        public ICommand TextBoxBouquetProductAmountClickCommand { get; }
        public ICommand TextBoxBouquetNameClickCommand { get; }
        public ICommand DeleteBouquetProductButtonCommand { get; }
        public ICommand ItemClickCommand { get; }
        public ICommand AddProductCommand { get; }
        public ICommand CreateAndPrintCommand { get; }
        public ICommand BackCommand { get; }
        public ICommand CloseCommand { get; }
        public ICommand SetNameCommand { get; }
        public ICommand RemoveCommand { get; }
        #endregion

        public ObservableCollection<ProductAndGroupItem> ProductItems
        {
            get => _productItems;
            // A new list can change whether Back is allowed, so the command re-queries
            // CanExecuteBack.
            set
            {
                _productItems = value;
                OnPropertyChanged();
                ((RelayCommand)BackCommand).RaiseCanExecuteChanged();
            }
        }

        // FilteredProducts property is needed to the filtering of Products item from INPUT field
        public ICollectionView FilteredProducts
        {
            get => _filteredProducts;
            set
            {
                _filteredProducts = value;
                OnPropertyChanged();
            }
        }

        // SearchText property is needed to the filtering of Products item from INPUT field
        public string SearchText
        {
            get => _searchText;
            // Re-running the view's filter is what starts a search: FilterProducts runs per item
            // and may replace ProductItems. FilteredProducts must already be set, and the Refresh
            // call in the constructor sets it.
            set
            {
                _searchText = value;
                OnPropertyChanged();
                FilteredProducts.Refresh();
            }
        }

        public ProductAndGroupItem SelectedProductAndGroupItem
        {
            get => _selectedProductAndGroupItem;
            set
            {
                _selectedProductAndGroupItem = value;
                OnPropertyChanged();
            }
        }

        public ObservableCollection<BouquetBuilderModel> BouquetItems
        {
            get => _bouquetItems;
            set
            {
                _bouquetItems = value;
                OnPropertyChanged();
            }
        }

        public BouquetBuilderModel SelectedBouquetItem
        {
            get => _selectedBouquetItem;
            set
            {
                _selectedBouquetItem = value;
                OnPropertyChanged();
            }
        }

        public string BouquetName
        {
            get => _bouquetName;
            set
            {
                _bouquetName = value;
                OnPropertyChanged();
            }
        }
        public string SearchItemName
        {
            get => _searchItemName;
            set
            {
                _searchItemName = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The bouquet total, recomputed from every item's FullPrice by OnResultSumChanged and
        /// UpdateResultSum. UpdateProduct sends it as the sale price.
        /// </summary>
        public decimal ResultSum
        {
            get => _resultSum;
            set
            {
                _resultSum = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Puts products after every other item type, each part sorted by name. LINQ OrderBy is
        /// stable, so the last key decides and earlier keys break ties. Example: Rose (product),
        /// Flowers (group), Apple (product) sort by name to Apple, Flowers, Rose, then by the group
        /// flag to Apple, Rose, Flowers, then by the product flag to Flowers, Apple, Rose.
        /// </summary>
        private List<ProductAndGroupItem> GetProductAndGroupItems(List<ProductAndGroupItem> productAndGroupItems = null)
        {
            return productAndGroupItems == null
                ? ProductsHelper.GetHierarchicalMenu().OrderBy(x => x.Name).OrderBy(x => x.Type == MenuItemType.ProductGroup).OrderBy(x => x.Type == MenuItemType.Product).ToList()
                : productAndGroupItems.OrderBy(x => x.Name).OrderBy(x => x.Type == MenuItemType.ProductGroup).OrderBy(x => x.Type == MenuItemType.Product).ToList();
        }

        /// <summary>
        /// Keeps ResultSum current. Added items get their PropertyChanged wired to UpdateResultSum,
        /// so later amount edits update the total; removed items are unwired so they no longer
        /// affect it. The total is recomputed after every collection change, e.g. items with
        /// FullPrice 375 and 120 give 495.
        /// </summary>
        private void OnResultSumChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                foreach (var item in e.NewItems)
                {
                    ((BouquetBuilderModel)item).PropertyChanged += UpdateResultSum;
                }
            }

            if (e.Action == NotifyCollectionChangedAction.Remove)
            {
                foreach (var item in e.OldItems)
                {
                    ((BouquetBuilderModel)item).PropertyChanged -= UpdateResultSum;
                }
            }

            ResultSum = BouquetItems.Sum(s => s.FullPrice);
        }

        /// <summary>
        /// Recomputes the whole total on any property change of any item rather than adjusting by a
        /// difference, so the order in which an item's properties change does not matter.
        /// </summary>
        private void UpdateResultSum(object? sender, PropertyChangedEventArgs e)
        {
            ResultSum = BouquetItems.Sum(s => s.FullPrice);
        }

        /// <summary>
        /// Only a Window passed as the command parameter is closed; any other parameter is ignored.
        /// </summary>
        private void Close(object obj)
        {
            if (obj is not Window window)
            {
                return;
            }
            window.Close();
        }

        /// <summary>
        /// Only string parameters are taken; any other value leaves the name unchanged.
        /// </summary>
        private void SetName(object obj)
        {
            if (obj is string str)
            {
                BouquetName = str;
            }
        }

        /// <summary>
        /// Removes an item after a yes/no confirmation, only if it is still in BouquetItems.
        /// NormalizeWindow sits in finally, so the window is restored after the popup whether the
        /// user agrees, declines or an error is shown.
        /// </summary>
        private void DeleteBouquetItem(object item)
        {
            try
            {
                if (item is not BouquetBuilderModel i)
                {
                    return;
                }
                if (item == null || !BouquetItems.Contains(i))
                {
                    return;
                }
                MinimizeWindow?.Invoke();
                if (_viewManager.ShowYesNoPopup("RalreRex",
                        $"Вы действительно хотите удалить товар {i.Name} из букета?"))
                {
                    BouquetItems.Remove(i);
                }
            }
            catch (Exception e)
            {
                PluginContext.Log.Error(e);
                _viewManager.ShowErrorPopup(e.Message);
            }
            finally
            {
                NormalizeWindow?.Invoke();
            }
          
        }

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Back is allowed when every listed item has a parent group, meaning the list is below the
        /// root, or when search text is set so that Back can clear it. An empty list also counts as
        /// allowed, because All is true on no items.
        /// </summary>
        bool CanExecuteBack(object obj)
        {
            return ProductItems.All(p => p.ParentProductGroupId.HasValue) || !string.IsNullOrEmpty(SearchText);
        }

        private void OnTextBoxBouquetNameClick(object obj)
        {
            // Clears the placeholder on click, comparing without regard to case; any other text
            // the user has typed is kept.
            if (string.Equals(BouquetName, DefaultBouquetName, StringComparison.OrdinalIgnoreCase))
            {
                BouquetName = string.Empty;
            }
        }

        /// <summary>
        /// Edits an item's amount through a numeric dialog. The window is minimized for the dialog
        /// and restored in finally on every path.
        /// </summary>
        private void OnTextBoxBouquetProductAmountClick(object parameter)
        {
            try
            {
                if (parameter is not BouquetBuilderModel bouquetItem)
                {
                    return;
                }

                MinimizeWindow?.Invoke();

                var inputDialog = _viewManager.ShowExtendedInputDialog("Количество", "Введите количество",
                    new ExtendedInputDialogSettings
                    {
                        NumericInputMode = NumericInputMode.DecimalAndText,
                        TabTitleNumericString = "Ввод",
                        DefaultDecimalValue = Decimal.One,
                    });

                // Any result that is not a DecimalInputDialogResult, including null, leaves the
                // item unchanged.
                if (inputDialog is not DecimalInputDialogResult result)
                {
                    return;
                }

                // Amounts that round to zero at two decimals, such as 0.004, are ignored, and the
                // item keeps its old amount.
                if (Math.Round(result.Decimal, 2) == Decimal.Zero)
                {
                    return;
                }

                // Line total computed before the checks, e.g. price 150 and amount 2.5 give 375.
                var resultSum = bouquetItem.Price * result.Decimal;

                if (result.Decimal > 10000)
                {
                    _viewManager.ShowOkPopup("Внимание", $"Вы пытаетесь создать букет с количеством, превышающим максимально допустимое (10000)");
                    return;
                }

                // Totals that reach int.MaxValue are refused with a warning, and nothing changes.
                if (resultSum >= int.MaxValue)
                {
                    _viewManager.ShowOkPopup("Внимание", $"Вы пытаетесь создать букет с очень высокой стоимостью. Необходимо изменить состав букета, т.к. нет возможности создать букет с такой стоимостью ({int.MaxValue:C2})");
                    return;
                }

                // Amount and FullPrice are set together. Any PropertyChanged the item raises
                // reaches UpdateResultSum, which recomputes ResultSum.
                bouquetItem.Amount = result.Decimal;
                bouquetItem.FullPrice = resultSum;
            }
            catch (Exception e)
            {
                PluginContext.Log.Error(e);
                _viewManager.ShowErrorPopup(e.Message);
            }
            finally
            {
                NormalizeWindow?.Invoke();
            }
        }

        /// <summary>
        /// Removes the selected bouquet item after an OK/Cancel confirmation. NormalizeWindow is
        /// called on both the cancel path and the remove path to undo MinimizeWindow. Removing from
        /// BouquetItems unwires the item and recomputes ResultSum.
        /// </summary>
        public void Remove(object obj)
        {
            if (SelectedBouquetItem == null)
            {
                return;
            }

            MinimizeWindow?.Invoke();

            if (!_viewManager.ShowOkCancelPopup("Удалить позицию", $"Вы действительно хотите удалить позицию '{SelectedBouquetItem.Name}' из состава букета?", okButtonText: "Да", escButtonText: "Нет"))
            {
                NormalizeWindow?.Invoke();
                return;
            }

            BouquetItems.Remove(SelectedBouquetItem);

            NormalizeWindow?.Invoke();
        }

        /// <summary>
        /// Rebuilds the stored composition from FlowerShopDb, with amounts rounded to two decimals.
        /// Each item takes its current price from the Front API product with the same Id, and items
        /// whose product is not found are left out. A missing database record throws
        /// NullReferenceException, which the constructor does not catch.
        /// </summary>
        private void GetExistedBouquetItemsFromDb(BouquetModel selectedBouquet)
        {
            if (!FlowerShopDb.TryGet(selectedBouquet.Id, out var bouquetItem))
            {
                throw new NullReferenceException("Bouquet item from database is null");
            }

            var bouquetItems = new List<BouquetBuilderModel>(bouquetItem.Items.Select(i => new BouquetBuilderModel(i.Id, i.Name, Math.Round(i.Amount, 2))).ToList());

            var result = new List<BouquetBuilderModel>();
            foreach (var bouquet in bouquetItems)
            {
                var product = Resto.Front.Api.PluginContext.Operations.TryGetProductById(bouquet.Id);
                if (product is not null)
                {
                    // FullPrice is rounded to two places, e.g. price 40 and amount 3 give 120.00.
                    result.Add(new BouquetBuilderModel
                    {
                        Id = bouquet.Id,
                        Amount = bouquet.Amount,
                        Name = bouquet.Name,
                        Price = product.Price,
                        FullPrice = Math.Round(product.Price * bouquet.Amount, 2),
                    });
                }
            }

            // Items are added one by one, so each one raises CollectionChanged and is wired for
            // total updates.
            result.ForEach(BouquetItems.Add);
        }

        /// <summary>
        /// Saves and prints the bouquet. It checks the composition and settings, normalizes the
        /// name, then either updates the edited product or creates a new product with an assembly
        /// chart. Every failure ends in an error popup, and the window is closed only after
        /// printing succeeds.
        /// </summary>
        private void CreateAndPrint(object obj)
        {
            try
            {
                // Each precondition failure is thrown as a plain Exception, so its message appears
                // in the error popup in the catch below.
                if (!BouquetItems.Any())
                {
                    throw new Exception("Укажите состав букета перед созданием.");
                }

                if (!PluginSettingsHelper.TaxCategoryCorrect)
                {
                    throw new Exception("Невозможно создать\\обновить букет. Налоговая категория не найдена.");
                }

                if (!PluginSettingsHelper.FolderCreated)
                {
                    throw new Exception("Невозможно создать\\обновить букет. Указанная папка не найдена.");
                }

                // Only spaces are trimmed. An empty name or an exact copy of the placeholder
                // becomes the default name from settings.
                BouquetName = BouquetName?.Trim(' ');
                BouquetName = string.IsNullOrEmpty(BouquetName) || BouquetName.Equals(DefaultBouquetName) ? Settings.Default.DefaultName : BouquetName;

                // The load screen is closed in finally, after success and on every error path.
                ShowLoadScreen("Пожалуйста, подождите, создаем\\редактируем букет...");
                // Editing goes through UpdateProduct and prints the returned BouquetInfo, and the
                // creation steps below are skipped.
                if (_bouquetBuilderViewState == BouquetBuilderViewState.UpdateBouquet)
                {
                    var product = UpdateProduct();
                    _viewManager.ShowOkPopup("SymeVo.RalreRex", "Обновление букета успешно завершено.");
                    if (!PrintHelper.PrintBouquetInfo(product))
                    {
                        throw new Exception("Printing error. Try again.");
                    }
                    Close(obj);
                    return;
                }

                // The total is recomputed from each price and amount and rounded to two places,
                // e.g. 150×2.5 + 40×3 = 495.00, rather than taken from ResultSum.
                var resultSum = Math.Round(BouquetItems.Select(d => d.Price * d.Amount).Sum(), 2);

                var createdProduct = BouquetHandler.CreateBouquetProduct(BouquetName, resultSum);
                var items = BouquetItems.Select(i => new BouquetItem
                {
                    Id = i.Id,
                    Name = i.Name,
                    Amount = i.Amount,
                }).ToList();

                // The assembly chart is built from the created product and the item list, then
                // saved. Contains is checked afterwards, so a save that did not take effect stops
                // the flow before printing.
                var bouquet = BouquetHandler.CreateAssemblyChart(createdProduct, items);
                FlowerShopDb.AddOrUpdate(bouquet);

                if (!FlowerShopDb.Contains(bouquet.Id))
                {
                    throw new Exception($"Error save product '{createdProduct.Response.Name}' ({createdProduct.Response.Id}) info to db.");
                }

                PluginContext.Log.Info($"Product '{createdProduct.Response.Name}' ({createdProduct.Response.Id}) info save to db.");
                if (!PrintHelper.PrintBouquetInfo(bouquet))
                {
                    throw new Exception("Printing error. Try again.");
                }

                Close(obj);
            }
            catch (NullReferenceException)
            {
                // Any NullReferenceException, including the ones UpdateProduct throws with their
                // own messages, is shown only as a generic message asking the user to contact
                // support.
                MinimizeWindow?.Invoke();
                _viewManager.ShowErrorPopup("Ошибка создания букета, обратитесь в техническую поддержку.");
                NormalizeWindow?.Invoke();
            }
            catch (Exception e)
            {
                MinimizeWindow?.Invoke();
                _viewManager.ShowErrorPopup(e.Message);
                NormalizeWindow?.Invoke();
            }
            finally
            {
                CloseLoadScreen();
            }
        }

        /// <summary>
        /// Blocks until the server returns the current product, because the request copies its
        /// number, unit, parent, place type and type unchanged. The stored record decides whether
        /// the assembly chart must be rewritten. The name, ResultSum as sale price and the
        /// configured tax category are sent on every update.
        /// </summary>
        private BouquetInfo UpdateProduct()
        {
            var product = ApiClient.Instance.GetProductById(_selectedBouquetModel.Id).ConfigureAwait(false).GetAwaiter().GetResult()
                          ?? throw new NullReferenceException("Не удалось получить информацию о блюде от сервера.");
            if (!FlowerShopDb.TryGet(_selectedBouquetModel.Id, out var bouquetInfo))
            {
                throw new NullReferenceException("Позиция не найдена в базе данных.");
            }

            // A rewrite is needed when the counts differ or any current item has no stored item
            // with the same Id and exactly the same Amount. Example: stored A×2, B×1 and current
            // A×2, B×1.5 have equal counts, but B finds no match, so the chart is rewritten. When
            // nothing changed, assemblyChart stays null.
            var needUpdateAssemblyChart = bouquetInfo.Items.Count != BouquetItems.Count ||
                                          BouquetItems.Any(a => !bouquetInfo.Items.Any(b => b.Id == a.Id && b.Amount == a.Amount));
            var assemblyChart = needUpdateAssemblyChart ? BouquetItems.Select(s => new BouquetItem
            {
                Id = s.Id,
                Amount = s.Amount,
                Name = s.Name,
            }).ToList() : null;

            if (assemblyChart == null && needUpdateAssemblyChart)
            {
                throw new NullReferenceException("Не указаны позиции для обновления букета.");
            }

            return BouquetHandler.UpdateBouquet(new UpdateProductRequest
            {
                Id = product.Id,
                Name = BouquetName,
                Num = product.Num,
                DefaultIncludedInMenu = true,
                Deleted = false,
                MainUnit = product.MainUnit,
                Parent = product.Parent,
                PlaceType = product.PlaceType,
                DefaultSalePrice = ResultSum,
                Type = product.Type,
                TaxCategory = Settings.Default.TaxCategory
            }, needUpdateAssemblyChart, assemblyChart);
        }

        /// <summary>
        /// The collection view calls this once per item. Besides accepting or hiding items, it
        /// starts a search, reuses one already done, or restores the full menu, depending on the
        /// search text and the static search state.
        /// </summary>
        private bool FilterProducts(object obj)
        {
            try
            {
                if (obj is not ProductAndGroupItem)
                {
                    return false;
                }

                if (_isRefresh)
                {
                    return true;
                }

                // Texts of two characters or fewer do not search. If search results had replaced
                // the menu, the flags are reset and the full menu is reloaded once.
                if (string.IsNullOrEmpty(SearchText) || SearchText.Length <= 2)
                {
                    if (!_productsAndGroupsUpdated)
                    {
                        _searchCompleted = new KeyValuePair<string, bool>(string.Empty, false);

                        _productsAndGroupsUpdated = true;
                        Refresh();
                    }

                    return true;
                }

                // Same text as the last successful search: ProductItems already holds its results,
                // so every item is shown.
                if (_searchCompleted.Key.Equals(SearchText, StringComparison.OrdinalIgnoreCase) && _searchCompleted.Value)
                {
                    return true;
                }

                // New text of three or more characters: TryGetProducts searches and, on a match,
                // swaps ProductItems through Refresh. With no match this item is hidden and
                // nothing is recorded, so the next item's call searches again.
                if (!TryGetProducts(out _))
                {
                    return false;
                }

                return true;
            }
            catch (Exception e)
            {
                // A failure while filtering is logged and shown in a popup, and the item is
                // hidden.
                PluginContext.Log.Error(e);
                MinimizeWindow?.Invoke();
                _viewManager.ShowErrorPopup(e.Message);
                NormalizeWindow?.Invoke();
                return false;
            }
        }

        /// <summary>
        /// Searches ProductsHelper.ActiveProducts and, when anything matches, records the search
        /// and shows the results. It returns false without touching the list or the flags when
        /// nothing matches.
        /// </summary>
        private bool TryGetProducts(out List<ProductAndGroupItem> productsAndGroupsItems)
        {
            try
            {
                ShowLoadScreen(ValvanixResources.WaitMessageText);

                // Names are matched by substring after lowering both sides, so "RoS" matches "Red
                // rose".
                productsAndGroupsItems = ProductsHelper.ActiveProducts
                                             .Where(i => i.Name.ToLower()
                                                 .Contains(SearchText.ToLower()))?
                                             .ToList()
                                         ?? new List<ProductAndGroupItem>();

                if (!productsAndGroupsItems.Any())
                {
                    return false;
                }

                // Поиск завершен
                _searchCompleted = new KeyValuePair<string, bool>(SearchText, true);

                // После ввода в поле для поиска, данные были обновлены, записываем обратно
                _productsAndGroupsUpdated = false;

                // Found items missing from ProductsHelper.MenuItems, matched by Id, are appended
                // to it; entries already there are kept as they are.
                var addedItems = productsAndGroupsItems.Where(i => !ProductsHelper.MenuItems.Any(m => m.Id.Equals(i.Id))).ToList();
                ProductsHelper.MenuItems.AddRange(addedItems);

                Refresh(productsAndGroupsItems);
                return true;
            }
            finally
            {
                CloseLoadScreen();
            }
        }

        /// <summary>
        /// Moves the list up one folder level, or clears an active search instead.
        /// </summary>
        private void Back(object obj)
        {
            try
            {
                ShowLoadScreen(ValvanixResources.WaitMessageText);

                Resto.Front.Api.Data.Assortment.IProductGroup productGroup = null;
                    // Finds the group that holds the current list: for a group item its parent
                    // group, for a product its parent. The first item that has a parent decides.
                    foreach (var item in ProductItems)
                    {
                        if (item.Type.Equals(MenuItemType.ProductGroup)) // родительская группа
                        {
                            var productGroupFromOperations = Resto.Front.Api.PluginContext.Operations.GetProductGroupById(item.Id);
                            productGroup = Resto.Front.Api.PluginContext.Operations.TryGetParentByProductGroup(productGroupFromOperations);
                        }
                        else
                        {
                            var product = Resto.Front.Api.PluginContext.Operations.GetProductById(item.Id);
                            productGroup = Resto.Front.Api.PluginContext.Operations.TryGetParentByProduct(product);
                        }

                        if (productGroup is not null)
                            break;
                    }

                // No parent was found, so the list is at the root or shows parentless results.
                // Clearing SearchText runs the filter, and the flag set to false makes that run
                // reload the menu.
                if (productGroup is null)
                {
                    _productsAndGroupsUpdated = false; // Чтоб просто обновить контекст с сервера без логики
                    SearchText = string.Empty;
                    Refresh();
                    return;
                }

                var productAndGroupItems = new List<ProductAndGroupItem>();

                // The level above the current folder is its parent's contents, or the root menu
                // when the folder has no parent. Example: inside Roses under Flowers, the list
                // goes back to the contents of Flowers.
                var parentProductGroup = Resto.Front.Api.PluginContext.Operations.TryGetParentByProductGroup(productGroup);
                productAndGroupItems.AddRange(parentProductGroup is not null
                    ? ProductsHelper.GetHierarchicalMenu(parentProductGroup)
                    : ProductsHelper.GetHierarchicalMenu());

                // An active search takes priority: clearing it and reloading the root menu
                // replaces the level computed above.
                if (!string.IsNullOrEmpty(SearchText))
                {
                    SearchText = string.Empty;
                    Refresh();
                }
                else
                {
                    Refresh(productAndGroupItems);
                }
            }
            catch (ArgumentOutOfRangeException)
            {
                // don't throw, don't log error because we catch when user click Back button from root products
            }
            catch (Exception e)
            {
                PluginContext.Log.Error(e);
                MinimizeWindow?.Invoke();
                _viewManager.ShowErrorPopup(e.Message);
                NormalizeWindow?.Invoke();
            }
            finally
            {
                CloseLoadScreen();
            }
        }

        /// <summary>
        /// Products go into the bouquet and groups open as folders; other item types are ignored.
        /// Errors from either path end in a popup.
        /// </summary>
        private void OnProductsItemClicked(object parameter)
        {
            try
            {
                if (parameter is not ProductAndGroupItem productItem)
                {
                    return;
                }

                switch (productItem.Type)
                {
                    case MenuItemType.Product:
                        {
                            AddProductToList(productItem);
                            break;
                        }
                    case MenuItemType.ProductGroup:
                        {
                            ShowFolder(productItem);
                            break;
                        }
                    default:
                        break;
                }
            }
            catch (Exception e)
            {
                _viewManager.ShowErrorPopup(e.Message);
            }
        }

        /// <summary>
        /// Adds a product with an amount asked from the user, using the same zero, 10000 and
        /// int.MaxValue rules as OnTextBoxBouquetProductAmountClick. Exceptions propagate to
        /// OnProductsItemClicked. The finally block clears the list selection and restores the
        /// window on every path.
        /// </summary>
        private void AddProductToList(ProductAndGroupItem productItem)
        {
            try
            {
                MinimizeWindow?.Invoke();

                // A product already in the bouquet, matched by Id, is refused with an error popup.
                if (BouquetItems.Any(i => i.Id == productItem.Id))
                {
                    _viewManager.ShowErrorPopup($"Данная позиция {productItem.Name} уже была добавлена в текущий букет ранее!");
                    return;
                }

                var inputDialog = _viewManager.ShowExtendedInputDialog("Количество", "Введите количество",
                    new ExtendedInputDialogSettings
                    {
                        NumericInputMode = NumericInputMode.DecimalAndText,
                        TabTitleNumericString = "Ввод",
                        DefaultDecimalValue = Decimal.One,
                    });

                if (inputDialog is not DecimalInputDialogResult result)
                {
                    return;
                }

                if (Math.Round(result.Decimal, 2) == Decimal.Zero)
                {
                    return;
                }

                var resultSum = productItem.Price * result.Decimal;

                if (result.Decimal > 10000)
                {
                    _viewManager.ShowOkPopup("Внимание", $"Вы пытаетесь создать букет с количеством, превышающим максимально допустимое (10000)");
                    return;
                }

                if (resultSum >= int.MaxValue)
                {
                    _viewManager.ShowOkPopup("Внимание", $"Вы пытаетесь создать букет с очень высокой стоимостью. Необходимо изменить состав букета, т.к. нет возможности создать букет с такой стоимостью ({int.MaxValue:C2})");
                    return;
                }

                var bouquetItem = new BouquetBuilderModel
                {
                    Id = productItem.Id,
                    Name = productItem.Name,
                    Amount = result.Decimal,
                    Price = productItem.Price,
                    FullPrice = resultSum,
                };

                // Adding raises CollectionChanged, which wires the item up and updates ResultSum.
                BouquetItems.Add(bouquetItem);
            }
            finally
            {
                SelectedProductAndGroupItem = null;
                NormalizeWindow?.Invoke();
            }
        }
        /// <summary>
        /// Opens a folder: an unknown group Id does nothing, and an empty folder keeps the current
        /// list shown. The load screen starts only after the group is found.
        /// </summary>
        private void ShowFolder(ProductAndGroupItem productItem)
        {
            try
            {
                var productGroup = Resto.Front.Api.PluginContext.Operations.TryGetProductGroupById(productItem.Id);
                if (productGroup is null)
                {
                    return;
                }

                ShowLoadScreen(ValvanixResources.WaitMessageText);
                var productAndGroupItems = ProductsHelper.GetHierarchicalMenu(productGroup);

                if (!productAndGroupItems.Any())
                {
                    return;
                }

                // Entries with the same Id are removed from ProductsHelper.MenuItems before the
                // fresh ones are added, so reopening a folder does not duplicate its items there.
                foreach (var item in productAndGroupItems)
                {
                    var found = ProductsHelper.MenuItems.FirstOrDefault(m => m.Id.Equals(item.Id));
                    if (found is not null)
                    {
                        ProductsHelper.MenuItems.Remove(found);
                    }
                }

                ProductsHelper.MenuItems.AddRange(productAndGroupItems); // Добавляем пачку продуктов
                Refresh(productAndGroupItems);
            }
            finally
            {
                CloseLoadScreen();
            }
        }

        /// <summary>
        /// Rebuilds the product list. With no argument the full hierarchical menu is loaded;
        /// otherwise the given items are shown; both go through the same ordering. A new default
        /// view is taken for the new collection and FilterProducts is attached to it, so filtering
        /// and search keep working after each rebuild.
        /// </summary>
        private void Refresh(List<ProductAndGroupItem> productAndGroupItems = null)
        {
            try
            {
                ShowLoadScreen(ValvanixResources.WaitMessageText);

                // Set before the old list is cleared and the new one assigned, and cleared once
                // the filter is attached, so every filter call during the rebuild accepts its
                // item.
                _isRefresh = true;
                ProductItems?.Clear();

                ProductItems = productAndGroupItems == null
                    ? new ObservableCollection<ProductAndGroupItem>(GetProductAndGroupItems())
                    : new ObservableCollection<ProductAndGroupItem>(GetProductAndGroupItems(productAndGroupItems));

                FilteredProducts = CollectionViewSource.GetDefaultView(ProductItems);
                FilteredProducts.Filter = FilterProducts;

                _isRefresh = false;
            }
            finally
            {
                CloseLoadScreen();
            }
        }
    }
}
