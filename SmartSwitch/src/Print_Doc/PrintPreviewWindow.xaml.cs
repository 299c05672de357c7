/*
 * Builds a one-page A4 configuration report and shows it in the XAML's dvReport viewer as soon as
 * the window is constructed. buildReport stacks a bold title, a two-column grid of device facts
 * and a seven-column table of outputs into a StackPanel, places it on a FixedPage and wraps that
 * in a FixedDocument. Device facts come from devProperties and the owner's STATUS_DATA, and rows
 * come from the owner's OUTPUTS_DATA. addInfoRow and addRow each append one row at the bottom of a
 * grid, and addCell places one text block in it.
 */
using SignalsMonitor;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace Smart_Switch.Print_Doc
{
    /// <summary>
    /// Print preview of the configuration report: one A4 page in a DocumentViewer, whose Print command prints it.
    /// </summary>
    public partial class PrintPreviewWindow : Window
    {
        // A4 in device-independent pixels (1/96 inch).
        private const double pageWidth = 793.7;
        /// <summary>
        /// 210 mm is 8.27 in, and times 96 that gives 793.7. 297 mm is 11.69 in, and times 96 that
        /// gives 1122.5.
        /// </summary>
        private const double pageHeight = 1122.5;
        /// <summary>
        /// Applied on the left and top of the page, and subtracted twice from the width: 793.7 -
        /// 120 = 673.7 for the content.
        /// </summary>
        private const double pageMargin = 60;

        /// <summary>
        /// Read only through ?. in buildReport, so a null parent gives empty info fields and a
        /// table with only its header row.
        /// </summary>
        private readonly MainWindow parent;
        private clStandardLists.dev_properties devProperties;

        /// <param name="dict">the language dictionary; the report's labels are plain English like the rest of the tool</param>
        public PrintPreviewWindow(MainWindow parent, clStandardLists.dev_properties devProperties, ResourceDictionary dict)
        {
            // dvReport is created from the XAML here, so this must run before the document is
            // assigned to it below.
            InitializeComponent();
            this.parent = parent;
            this.devProperties = devProperties;
            Owner = parent;
            dvReport.Document = buildReport();
        }

        private FixedDocument buildReport()
        {
            StackPanel spReport = new StackPanel();
            // Gives the report 673.7 wide, which leaves room for the 130-wide label column and the
            // 570 of fixed table columns.
            spReport.Width = pageWidth - 2 * pageMargin;

            TextBlock tbTitle = new TextBlock();
            tbTitle.Text = "Configuration Report";
            tbTitle.FontSize = 20;
            tbTitle.FontWeight = FontWeights.Bold;
            tbTitle.Margin = new Thickness(0, 0, 0, 15);
            spReport.Children.Add(tbTitle);

            // Null when there is no parent; each status field below then shows as empty text.
            clStatus status = parent?.STATUS_DATA;
            Grid gridInfo = new Grid();
            gridInfo.Margin = new Thickness(0, 0, 0, 20);
            gridInfo.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(130) });
            gridInfo.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            addInfoRow(gridInfo, "Device:", devProperties.DEV_NAME);
            addInfoRow(gridInfo, "Firmware:", status?.FIRMWARE);
            addInfoRow(gridInfo, "Serial number:", status?.SERIAL_NUMBER);
            addInfoRow(gridInfo, "Profile:", status?.ACTIVE_PROFILE_NAME);
            // "g" is the current culture's short date plus short time, taken when the preview is
            // opened.
            addInfoRow(gridInfo, "Date:", DateTime.Now.ToString("g"));
            spReport.Children.Add(gridInfo);

            Grid gridOutputs = new Grid();
            // One width per header cell below; together they take 570 of the 673.7 available.
            double[] widths = { 50, 180, 60, 70, 70, 70, 70 };
            foreach (double width in widths)
            {
                gridOutputs.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(width) });
            }
            // Added before any output, so the header always becomes row 0.
            addRow(gridOutputs, true, "Output", "Name", "Fuse", "Function", "Input 1", "Input 2", "Input 3");

            clOutput[] outputs = parent?.OUTPUTS_DATA;
            if (outputs != null)
            {
                // Take stops at TOTAL_OUTPUTS, or earlier when the array is shorter. With 12
                // entries and TOTAL_OUTPUTS 8, only the first 8 are listed.
                foreach (clOutput output in outputs.Take(devProperties.TOTAL_OUTPUTS))
                {
                    // Skipping a null entry adds no row, so the table shows no empty line for it.
                    if (output == null)
                    {
                        continue;
                    }

                    string name = String.IsNullOrEmpty(output.FRIENDLY_NAME) ? output.OUTPUT_NAME : output.FRIENDLY_NAME;
                    // -1 prints as "-", and any other size prints as its number.
                    string fuse = (output.FUSE_SIZE == -1) ? "-" : output.FUSE_SIZE.ToString();
                    addRow(gridOutputs, false, output.OUTPUT_ID.ToString(), name, fuse, output.FUNCTION_ID_1.ToString(),
                        output.EX_INPUT_1.ToString(), output.EX_INPUT_2.ToString(), output.EX_INPUT_3.ToString());
                }
            }
            spReport.Children.Add(gridOutputs);

            FixedPage page = new FixedPage();
            page.Width = pageWidth;
            page.Height = pageHeight;
            page.Background = Brushes.White;
            FixedPage.SetLeft(spReport, pageMargin);
            FixedPage.SetTop(spReport, pageMargin);
            page.Children.Add(spReport);

            PageContent content = new PageContent();
            content.Child = page;
            FixedDocument document = new FixedDocument();
            // Makes the paginator report A4, so printing uses the same page size as the preview.
            document.DocumentPaginator.PageSize = new Size(pageWidth, pageHeight);
            document.Pages.Add(content);
            return document;
        }

        private static void addInfoRow(Grid grid, string label, string value)
        {
            // The count before adding is the new row's index, so each call lands below all earlier
            // rows.
            int row = grid.RowDefinitions.Count;
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            addCell(grid, row, 0, label, true);
            // A null value becomes empty. Leading and trailing NUL and space characters are
            // removed, so "ABC\0\0 " shows as "ABC".
            addCell(grid, row, 1, (value ?? "").Trim('\0', ' '), false);
        }

        private static void addRow(Grid grid, bool header, params string[] cells)
        {
            int row = grid.RowDefinitions.Count;
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            for (int col = 0; col < cells.Length; col++)
            {
                Border border = new Border();
                border.BorderBrush = Brushes.Gray;
                // The header's bottom rule is 1.5 thick, and data rows get a 0.5 line.
                border.BorderThickness = new Thickness(0, 0, 0, header ? 1.5 : 0.5);
                Grid.SetRow(border, row);
                Grid.SetColumn(border, col);
                // The border is added before its cell's text, so the text is drawn over it.
                grid.Children.Add(border);
                addCell(grid, row, col, cells[col], header);
            }
        }

        private static void addCell(Grid grid, int row, int col, string text, bool bold)
        {
            TextBlock tb = new TextBlock();
            tb.Text = text;
            tb.FontSize = 12;
            tb.Margin = new Thickness(2, 3, 2, 3);
            // Text wider than its fixed column is cut and ends in "…" instead of spilling into the
            // next column.
            tb.TextTrimming = TextTrimming.CharacterEllipsis;
            if (bold)
            {
                tb.FontWeight = FontWeights.Bold;
            }
            Grid.SetRow(tb, row);
            Grid.SetColumn(tb, col);
            grid.Children.Add(tb);
        }
    }
}
