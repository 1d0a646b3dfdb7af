/*
 * A view model for a print options dialog. It edits a copy of the sheet selection and two print
 * flags, and writes them back to IJPK_SF_PrintCustomOptions only when OkCommand runs. The
 * constructor turns each (name, selected, order) tuple into a SheetInfo sorted by order.
 * OkExecuted rebuilds the tuple list from SheetList and sets IsAccepted, so the caller can tell OK
 * from a dialog that was just closed. Page setup goes straight to the print service and is enabled
 * only while the service allows it.
 */
using DevExpress.Mvvm;
using PrilaDex.JPK_SF.Interfaces.Services;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Input;

namespace PrilaDex.JPK_SF.ApplicationLayer.ViewModel
{
    public class JPK_SF_PrintOptionsViewModel : ViewModelBase
    {
        private IJPK_SF_PrintCustomOptions PrintCustomOptions;
        private IJPK_SF_PrintService PrintService;
        public virtual ObservableCollection<SheetInfo> SheetList { get; set; }
        public virtual bool AdjustSheetFormatToPaperWidth { get; set; }
        public virtual bool UseOptionsToAllSheets { get; set; }
        public virtual bool IsAccepted { get; private set; }
        public virtual ICommand PageSetupCommand { get; private set; }
        public virtual ICommand OkCommand { get; private set; }
        public JPK_SF_PrintOptionsViewModel(IJPK_SF_PrintCustomOptions printCustomOptions, IJPK_SF_PrintService printService)
        {
            PrintCustomOptions = printCustomOptions;
            PrintService = printService;

            SheetList = new ObservableCollection<SheetInfo>();

            // Sheets are shown sorted by Item3, the stored order, not in the stored list's order.
            foreach (var sheet in PrintCustomOptions.SelectedSheets.OrderBy(x => x.Item3))
            {
                SheetList.Add(
                    new SheetInfo()
                    {
                        Name = sheet.Item1,
                        IsSelected = sheet.Item2,
                        Order = sheet.Item3
                    }
                );
            }

            AdjustSheetFormatToPaperWidth = PrintCustomOptions.AdjustSheetFormatToPaperWidth;
            UseOptionsToAllSheets = PrintCustomOptions.UseOptionsToAllSheets;

            PageSetupCommand = new DelegateCommand(() => PrintService.ShowPageSetup(), () => PrintService.CanShowPageSetup());
            OkCommand = new DelegateCommand(OkExecuted, () => true);
        }

        private void OkExecuted()
        {
            // Each tuple takes Order from its SheetInfo, not from the item's position in
            // SheetList.
            PrintCustomOptions.SelectedSheets = SheetList.Select(x => Tuple.Create(x.Name, x.IsSelected, x.Order)).ToList();
            PrintCustomOptions.AdjustSheetFormatToPaperWidth = AdjustSheetFormatToPaperWidth;
            PrintCustomOptions.UseOptionsToAllSheets = UseOptionsToAllSheets;
            IsAccepted = true;
        }
    }
    /// <summary>
    /// A bindable row for one sheet, mirroring the (name, selected, order) tuple held by the print
    /// options.
    /// </summary>
    public class SheetInfo
    {
        public virtual string Name { get; set; }
        public virtual bool IsSelected { get; set; }
        public virtual int Order { get; set; }
    }
}
