/*
 * Drives the bouquets window. It loads each stored bouquet whose assembly chart was created into
 * an observable list and filters that list by search text through a collection view. It also
 * exposes print, delete, edit and close commands. Print, delete and edit raise MinimizeWindow
 * before leaving the window and NormalizeWindow in a finally block, so the window comes back even
 * on error. Delete removes the product on the server unless it is already deleted there, then
 * removes it from the local store and the list. Edit opens the builder modally and then reloads
 * the list. The list is replaced rather than changed in place, so the view and filter are
 * recreated each time.
 */
using ObriRel.Front.Kiosk.WPF;
using SymeVo.RalreRex.Api;
using SymeVo.RalreRex.DB;
using SymeVo.RalreRex.DTOs;
using SymeVo.RalreRex.Extensions;
using SymeVo.RalreRex.Handlers;
using SymeVo.RalreRex.Helpers;
using SymeVo.RalreRex.WPFs.Abstractions;
using SymeVo.RalreRex.WPFs.BouquetBuilder;
using SymeVo.RalreRex.WPFs.Enums;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.UI;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;

namespace SymeVo.RalreRex.WPFs.Bouquets
{
    class BouquetsViewModel : IBaseViewModel, INotifyPropertyChanged
    {
        private readonly IViewManager _viewManager;
        /// <summary>
        /// Builder window opened by the last edit; replaced on each edit.
        /// </summary>
        private BouquetBuilderView _bouquetBuilderView;
        private ObservableCollection<BouquetModel> _bouquets;
        private BouquetModel _selectedBouquet;
        /// <summary>
        /// Tied to the collection instance it was taken from, so it must be recreated whenever
        /// _bouquets is replaced.
        /// </summary>
        private ICollectionView _filteredProducts;
        private string _searchText;


        public event PropertyChangedEventHandler PropertyChanged;


        public BouquetsViewModel(
            IViewManager viewManager)
        {
            _viewManager = viewManager;
            Bouquets = new ObservableCollection<BouquetModel>(GetCreatedBouquets());

            PrintCommand         = new RelayCommand(Print);
            DeleteCommand        = new RelayCommand(DeleteSelectedBouquet);
            CloseCommand         = new RelayCommand(CloseWindow);
            EditCommand          = new RelayCommand(EditBouquet);
            // The default view is taken after Bouquets is set so that it wraps this collection,
            // and the filter must be attached to each new view.
            FilteredProducts     = CollectionViewSource.GetDefaultView(Bouquets);
            FilteredProducts.Filter = FilterProducts;
        }

        /// <summary>
        /// Builds a new list on each call, and a null result from GetAll gives an empty list. Names
        /// longer than 24 characters are cut to 24 and '...' is added, then the price rounded to
        /// two places is appended. For example, a 30-character name at 1234.567 becomes its first
        /// 24 characters, '...', and ' (1234.57р.)'.
        /// </summary>
        private List<BouquetModel> GetCreatedBouquets() =>
            (FlowerShopDb.GetAll()?.Where(i => i.AssemblyChartCreated))?.Select(x => new BouquetModel
            {
                Id = x.Id,
                Name = $"{(x.Name.Length > 24 ? (x.Name.Substring(0, 24) + "...") : x.Name)} " +
                       $"({Math.Round(x.Price, 2)}р.)",
            }).ToList() ?? (new List<BouquetModel>());


        public string PrintButtonName  => "Распечатать";
        public string EditButtonName   => "Редактировать";
        public string DeleteButtonName => "Удалить";
        public string CloseButtonName  => "Закрыть";
        public ICommand PrintCommand  { get; }
        public ICommand DeleteCommand { get; }
        public ICommand CloseCommand  { get; }
        public ICommand EditCommand   { get; }
            

        public ObservableCollection<BouquetModel> Bouquets
        {
            get => _bouquets;
            set
            {
                _bouquets = value;
                OnPropertyChanged(nameof(Bouquets));
            }
        }

        public BouquetModel SelectedBouquet
        {
            get => _selectedBouquet;
            set
            {
                _selectedBouquet = value;
                OnPropertyChanged(nameof(SelectedBouquet));
            }
        }

        public ICollectionView FilteredProducts
        {
            get => _filteredProducts;
            set
            {
                _filteredProducts = value;
                OnPropertyChanged(nameof(FilteredProducts));
            }
        }

        public string SearchText
        {
            get => _searchText;
            set
            {
                _searchText = value;
                OnPropertyChanged(nameof(SearchText));
                // Reapplies the filter as soon as the text changes.
                FilteredProducts.Refresh();
            }
        }


        public event Action MinimizeWindow;
        public event Action NormalizeWindow;


        // Фильтр для отображения товаров
        private bool FilterProducts(object obj)
        {
            var product = obj as BouquetModel;
            return product != null && (string.IsNullOrEmpty(SearchText) || product.Name.ToLower().Contains(SearchText.ToLower()));
        }

        /// <summary>
        /// Does nothing when no bouquet is selected or the store has no entry for its id. The
        /// finally block still raises NormalizeWindow on those early returns.
        /// </summary>
        private void Print(object obj)
        {
            try
            {
                if (SelectedBouquet is null)
                    return;

                if (!FlowerShopDb.Contains(SelectedBouquet.Id))
                    return;

                if (!FlowerShopDb.TryGet(SelectedBouquet.Id, out BouquetInfo bInfo) || bInfo is null)
                    return;

                MinimizeWindow?.Invoke();
                PrintHelper.PrintBouquetInfo(bInfo);
            }
            catch (Exception ex)
            {
                PluginContext.Log.Error(ex);
                _viewManager.ShowErrorPopup(ex.Message);
                return;
            }
            finally
            {
                NormalizeWindow?.Invoke();
            }
        }

        private void DeleteSelectedBouquet(object obj)
        {
            try
            {
                if (SelectedBouquet is null)
                    return;

                // Only bouquets that exist in the local store can be deleted.
                if (!FlowerShopDb.TryGet(SelectedBouquet.Id, out BouquetInfo bInfo))
                    return;

                MinimizeWindow?.Invoke();
                // Choosing the cancel button returns without changes, and the finally block still
                // restores the window.
                if (!(_viewManager.ShowOkCancelPopup("SymeVo.RalreRex", $"Вы действительно хотите удалить букет '{SelectedBouquet.Name}'?", "Да", "Нет")))
                    return;

                // Blocks until the server answers. ConfigureAwait(false) keeps the continuation
                // off the captured context, which avoids a deadlock while the UI thread waits. A
                // null product throws, and the catch logs the error and shows its message.
                var wholeProduct = ApiClient.Instance.GetProductById(SelectedBouquet.Id).ConfigureAwait(false).GetAwaiter().GetResult() ?? throw new NullReferenceException("Не удалось получить информацию о блюде от сервера.");
                // When the server already marks the product deleted, the server call is skipped,
                // so the local entry can still be cleaned up.
                if (!wholeProduct.Deleted)
                {
                    var removeResult = BouquetHandler.DeleteBouquet(SelectedBouquet.Id);
                    if (removeResult is null)
                        throw new NullReferenceException("Не удалось удалить букет. Попробуйте еще раз или обратитесь в техническую поддержку.");
                }

                // The local removal runs only after the server step succeeded or was skipped. The
                // list is then rebuilt from a copy without this id instead of reloading from the
                // store.
                FlowerShopDb.Remove(SelectedBouquet.Id);
                var sourceCollection = new List<BouquetModel>(Bouquets);
                sourceCollection.RemoveAll(i => i.Id == SelectedBouquet.Id);
                Refresh(sourceCollection);
            }
            catch (Exception ex)
            {
                PluginContext.Log.Error(ex);
                _viewManager.ShowErrorPopup(ex.Message);
                return;
            }
            finally
            {
                NormalizeWindow?.Invoke();
            }
        }


        private void EditBouquet(object obj)
        {
            if (SelectedBouquet != null)
                ShowEditBouquetView(SelectedBouquet);
        }


        /// <summary>
        /// Expects the window as the command parameter; any other value is ignored.
        /// </summary>
        private void CloseWindow(object obj)
        {
            var window = obj as Window;
            if (window is null)
                return;

            window.Close();
        }

        
        private void ShowEditBouquetView(BouquetModel selectedBouquet)
        {
            try
            {
                MinimizeWindow?.Invoke();

                // Replaces the truncated display name, which carries the price, with the stored
                // name before handing it to the builder. If the id is no longer stored, data is
                // null, and the catch only logs the error without a popup.
                var data = FlowerShopDb.GetAll()?.FirstOrDefault(i => i.Id == selectedBouquet.Id);
                selectedBouquet.Name = data.Name;

                UiDispatcher.DispatcherCallback(() =>
                {
                    _bouquetBuilderView = new BouquetBuilderView(_viewManager, BouquetBuilderViewState.UpdateBouquet, selectedBouquet)
                    {
                        WindowStyle = WindowStyle.None,
                        AllowsTransparency = true,
                        Topmost = true
                    };

                   // ShowDialog returns only when the builder window is closed.
                   _bouquetBuilderView.ShowDialog();
                });

                // Reloads from the store so that changes made in the builder appear in the list.
                Refresh();
            }
            catch (Exception ex)
            {
                PluginContext.Log.Error(ex);
                return;
            }
            finally
            {
                NormalizeWindow?.Invoke();
            }
        }

        protected virtual void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null) =>
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));


        /// <summary>
        /// With no argument, reloads from the store; with a list, shows that list. Either way, a
        /// new collection, view and filter replace the old ones and the bindings are notified. The
        /// current SearchText stays applied through the reattached filter.
        /// </summary>
        private void Refresh(List<BouquetModel> bouquetModels = null)
        {
            Bouquets = new ObservableCollection<BouquetModel>(bouquetModels ?? GetCreatedBouquets());
            FilteredProducts = CollectionViewSource.GetDefaultView(Bouquets);
            FilteredProducts.Filter = FilterProducts;
        }
    }
}
