/*
 * Builds the main window of a desktop print agent that fetches a PDF with a user-entered key,
 * previews it and sends chosen pages to a local printer. A click on the download button starts a
 * BackgroundWorker that redeems the key through DownloadService, loads the unzipped bytes into
 * PdfDocumentService and shows a page-limited copy in the viewer. A click on the print button
 * checks printer, document and page ranges, then hands PrintWorkflowService the full original
 * document on a second worker. The two workers share the document service, the downloaded bytes
 * and redeemKey, and reach controls only through InvokeIfRequired. Most user actions and failures
 * are reported through AppLogService.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Runtime;
using System.Runtime.Remoting.Messaging;
using System.Windows.Forms;
using IxmeDex;
using IxmeDex.Enum;
using IxmeDex.Models;
using IxmeDex.Service;
using IxmeDex.Utils;
using PdfiumViewer;

namespace BelreVio
{
    public class Main : Form
    {
        /// <summary>
        /// Client size the designer layout was drawn for. It becomes both the scroll minimum and,
        /// once frame borders are added, the largest size the window may take.
        /// </summary>
        private static readonly Size DesignedClientSize = new Size(884, 691);
        private static readonly Size MinimumResponsiveFormSize = new Size(560, 420);
        /// <summary>
        /// Pixels left free around the window when the starting size is taken from the screen's
        /// working area.
        /// </summary>
        private const int ScreenMargin = 32;

        private PdfDocumentService _pdfDocumentService;
        private PageRangeService _pageRangeService;
        private ProcessMemoryService _processMemoryService;
        private PrinterService _printerService;
        private DownloadService _downloadService;
        private TelemetryQueueService _telemetryQueue;
        private AppLogService _appLog;
        private PrintWorkflowService _printWorkflowService;
        private BackgroundWorker backgroundWorker;
        /// <summary>
        /// Raw bytes of the last download. They are cleared at the start of every download and
        /// passed to the print workflow as PdfData.
        /// </summary>
        private byte[] _unzippedData;

        private IContainer components;
        private GroupBox DownloadGroupBox;
        private Button PasteCodeBtn;
        private Button DownloadBtn;
        private TextBox DownloadKey;
        private ProgressBar progressBar;
        private Label DownloadKeyLabel;
        private GroupBox PreviewGroupBox;
        private Label label1;
        private TextBox MessagesStatus;
        private PdfViewer pdfViewer;
        private GroupBox PrintGroupBox;
        private Label label2;
        private ComboBox PrinterList;
        private Button PrintPDfBtn;
        private CheckBox DublexPrinterChecker;
        private Label PageRangeLabel;
        private TextBox PageRangeTextBox;
        private Label PageRangeHintLabel;

        /// <summary>
        /// The key captured when a download starts. It is reused in logs and print options even if
        /// the text box changes later.
        /// </summary>
        private string redeemKey = string.Empty;
        /// <summary>
        /// A field initializer, so it runs before the constructor body and ConfigureForm can
        /// already read AppName.
        /// </summary>
        private readonly Config _config = new Config(Properties.Settings.Default.BaseApiUrl);

        public Main()
        {
            // Order matters: controls must exist before the window is sized, services before the
            // selection handler can log, and the memory and log services before LogStartup.
            // Printers are filled in later, in Load.
            InitializeComponent();
            ConfigureForm();
            InitializeServices();
            WireEvents();
            LogStartup();
        }

        private void Main_Load(object sender, EventArgs e)
        {
            LoadAvailablePrinters();
        }

        private void ConfigureForm()
        {
            // Runs after InitializeComponent, so it replaces the designer title.
            Text = _config.AppName;
            ConfigureResponsiveWindow();
        }

        /// <summary>
        /// Example on a 1024x600 working area: width is max(560, 992) = 992, then capped by
        /// MaximumSize; height is max(420, 568) = 568. That is below the outer designed height, so
        /// the form opens 568 tall and AutoScroll shows scroll bars for the 884x691 content.
        /// </summary>
        private void ConfigureResponsiveWindow()
        {
            AutoScroll = true;
            AutoScrollMinSize = DesignedClientSize;
            MinimumSize = MinimumResponsiveFormSize;
            MaximumSize = SizeFromClientSize(DesignedClientSize);

            Rectangle workingArea = Screen.FromControl(this).WorkingArea;
            int initialWidth = Math.Min(MaximumSize.Width, Math.Max(MinimumSize.Width, workingArea.Width - ScreenMargin));
            int initialHeight = Math.Min(MaximumSize.Height, Math.Max(MinimumSize.Height, workingArea.Height - ScreenMargin));

            Size = new Size(initialWidth, initialHeight);
            CenterToScreen();
        }

        private void InitializeServices()
        {
            _pdfDocumentService = new PdfDocumentService();
            _pageRangeService = new PageRangeService();
            _processMemoryService = new ProcessMemoryService(_config);
            _printerService = new PrinterService();

            _telemetryQueue = new TelemetryQueueService(
                _config,
                _config.TelemetryQueueCapacity,
                TimeSpan.FromSeconds(_config.TelemetryShutdownDrainSeconds));
            _appLog = new AppLogService(_telemetryQueue);

            // Gives the workflow callbacks into this form instead of control references. The
            // redeem lambda reads _downloadService only when it is invoked, so it uses the service
            // made by the latest download and is skipped while none exists.
            _printWorkflowService = new PrintWorkflowService(
                _config,
                _pageRangeService,
                _processMemoryService,
                _appLog,
                SetMessageStatus,
                ShowErrorMessage,
                SetPrintButtonEnabled,
                key => _downloadService?.Redeem(key),
                GetCurrentUuid);
        }

        private void WireEvents()
        {
            PrinterList.SelectedIndexChanged += OnPrinterSelected;
        }

        private void LogStartup()
        {
            _processMemoryService.LogApplicationArchitecture();
            _appLog.ApplicationStarted(_config.DeviceId, GetCurrentUuid());
        }

        private void LoadAvailablePrinters()
        {
            // Uses the connection type from the config as the filter, and adds the names in the
            // order the service returns them.
            var printers = _printerService.GetAvailablePrinters(_config.PrinterConnectionType);
            printers.ForEach(printerName => PrinterList.Items.Add(printerName));
            _appLog.PrinterListLoaded(printers.Count, string.Join(", ", printers), _config.PrinterConnectionType.ToString(), GetCurrentUuid());
        }

        /// <summary>
        /// Drops every digit and upper-cases the rest, so "ab12c" becomes "ABC". The result is
        /// passed to Download as the password alongside the raw key.
        /// </summary>
        private string ProcessPassword(string input)
        {
            return new string(input.Where(c => !char.IsDigit(c)).ToArray()).ToUpperInvariant();
        }

        private void DownloadBtn_Click(object sender, EventArgs e)
        {
            if (!ValidateDownloadKey()) return;
            // The key box and buttons stay disabled until RunWorkerCompleted. That keeps redeemKey
            // and the shared document state from changing during the download.
            ToggleUIControls(false);
            redeemKey = DownloadKey.Text;
            backgroundWorker = CreateBackgroundWorker(
                BackgroundWorker_DoWork,
                BackgroundWorker_RunWorkerCompleted,
                BackgroundWorker_ProgressChanged);
            backgroundWorker.RunWorkerAsync();
        }

        /// <summary>
        /// Raised on the UI thread, so the bar can be set directly. Percentages reported by the
        /// service must stay within 0–100, or setting Value throws.
        /// </summary>
        private void BackgroundWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            progressBar.Value = e.ProgressPercentage;
            MessagesStatus.Text = $"Downloading... {e.ProgressPercentage}%";
        }

        private void BackgroundWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Holds the exception DoWork rethrew. HandleDownloadError then logs a second
            // DownloadFailed entry with its dialog classification, besides this one, which carries
            // the exception.
            if (e.Error != null)
            {
                _appLog.DownloadFailed(
                    $"Error during background download/processing: {e.Error.Message}",
                    e.Error,
                    redeemKey,
                    e.Error.GetType().Name,
                    GetCurrentUuid());
                HandleDownloadError("An error occurred: " + e.Error.Message);
            }
            else if (!e.Cancelled)
            {
                // Reached only on success, because DoWork sets Cancel on every non-success result.
                progressBar.Value = 100;
            }
            // Re-enables everything, including Print, on failure as well. ValidatePdfDocument then
            // stops a print with nothing loaded.
            ToggleUIControls(true);
        }

        /// <summary>
        /// Runs on the worker thread; the click handler disables the controls and reads the key,
        /// and the viewer and dialogs are reached through InvokeIfRequired. Any exception is
        /// logged and rethrown so that RunWorkerCompleted receives it in e.Error.
        /// </summary>
        private void BackgroundWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                ((IDisposable)_downloadService)?.Dispose();
                // A new service for each download, after the previous one is disposed. The cast
                // makes the disposal work whether or not the service type exposes Dispose
                // publicly.
                _downloadService = new DownloadService(_config, _appLog);
                string passwordKey = ProcessPassword(redeemKey);
                // ReportProgress works only because CreateBackgroundWorker always sets
                // WorkerReportsProgress.
                Action<int> reportProgress = percent => backgroundWorker.ReportProgress(percent);

                backgroundWorker.ReportProgress(10);
                var result = _downloadService.Download(redeemKey, passwordKey, reportProgress);

                // The viewer lets go of the earlier preview, and the earlier documents and data are
                // dropped before the outcome is known, so a failed download also clears them.
                InvokeIfRequired(() => pdfViewer.Document = null);
                // The viewer is released before DisposeAll, so it never points at a disposed
                // document.
                _unzippedData = null;
                _pdfDocumentService.DisposeAll();
                if (result.Success && result.UnzippedData != null)
                {
                    _unzippedData = result.UnzippedData;
                    try
                    {
                        _pdfDocumentService.LoadDocuments(result.UnzippedData, reportProgress);
                    }
                    catch (Exception ex)
                    {
                        Serilog.Log.Error(ex, "Failed to load PDF document from downloaded data.");
                        // Wrapped so that e.Error in RunWorkerCompleted carries a readable message
                        // while the cause stays in InnerException.
                        throw new InvalidOperationException("Failed to process the downloaded file. It might be corrupted.", ex);
                    }
                    // The viewer only shows the limited preview copy. Printing always uses
                    // OriginalPdfDocument, so the preview limit never caps what is printed.
                    _pdfDocumentService.LimitPages(_config.PreviewPagesLimit);

                    InvokeIfRequired(() =>
                    {
                        pdfViewer.Document = _pdfDocumentService.LimitedPdfDocument;
                        pdfViewer.ZoomMode = PdfViewerZoomMode.FitWidth;
                    });
                    SetMessageStatus("Downloaded: " + result.Filename);
                }
                else
                {
                    // The message box opens on the UI thread. The worker is then marked canceled,
                    // so RunWorkerCompleted leaves the status and the bar as they are.
                    InvokeIfRequired(() => HandleDownloadError(result.Message));
                    e.Cancel = true;
                }
            }
            catch (Exception ex)
            {
                Serilog.Log.Error(ex, "Exception in BackgroundWorker_DoWork for download.");
                throw;
            }
        }

        private void HandleDownloadError(string errorMessage)
        {
            // The helper sorts the message into a dialog type and title. The same classification
            // is logged before any dialog opens.
            var (errorType, title) = ErrorDialogHelper.GetErrorDialogInfo(errorMessage);
            _appLog.DownloadFailed(
                errorMessage,
                null,
                redeemKey,
                errorType.ToString(),
                GetCurrentUuid());

            switch (errorType)
            {
                case ErrorDialogType.Warning:
                    ShowWarningMessage(errorMessage, title);
                    break;

                case ErrorDialogType.Error:
                    ShowErrorMessage(errorMessage, title);
                    break;

                // Any other classification gets an error icon and a fixed title instead of the
                // helper's title.
                default:
                    ShowErrorMessage(errorMessage, "Download Failed");
                    break;
            }
        }

        private void PrintPDfBtn_Click(object sender, EventArgs e)
        {
            // Short-circuit order matters: the document check must pass before
            // OriginalPdfDocument.PageCount is read below.
            if (!ValidatePrinterSelection() || !ValidatePdfDocument()) return;

            string selectedPrinter = PrinterList.SelectedItem.ToString();
            string pageRangeError;
            // Ranges are checked against the page count of the full original document, not the
            // limited preview.
            if (!_pageRangeService.TryParsePageRanges(
                PageRangeTextBox.Text,
                _pdfDocumentService.OriginalPdfDocument.PageCount,
                out var selectedPageRanges,
                out pageRangeError))
            {
                ShowErrorMessage(pageRangeError, "Invalid Pages");
                return;
            }

            try
            {
                // Ranges are inclusive pairs: (1,3) and (5,5) give 3 + 1 = 4 pages.
                int selectedPageCount = selectedPageRanges.Sum(range => range.Item2 - range.Item1 + 1);
                string pageRangeSummary = _pageRangeService.FormatPageRanges(selectedPageRanges);
                _appLog.PrintJobStarted(
                    selectedPrinter,
                    selectedPageCount,
                    _config.UseChunkedPrinting ? "chunked" : "full_document",
                    pageRangeSummary,
                    DublexPrinterChecker.Checked,
                    GetDuplexOrientation(),
                    _config.UseChunkedPrinting
                        ? _pageRangeService.CalculateChunkCount(selectedPageRanges, _config.MaxPagesPerChunk)
                        : selectedPageRanges.Count,
                    GetCurrentUuid());

                // This worker has no completion handler. The options object is built inside the
                // worker, when it runs, and the workflow reports status and errors through the
                // callbacks given in InitializeServices.
                CreateBackgroundWorker(
                    (s, args) =>
                    {
                        var options = new PrintOptions
                        {
                            PdfDocument = _pdfDocumentService.OriginalPdfDocument,
                            PrinterName = selectedPrinter,
                            PageRanges = selectedPageRanges,
                            DuplexEnabled = DublexPrinterChecker.Checked,
                            DuplexOrientation = GetDuplexOrientation(),
                            RedeemKey = redeemKey,
                            PdfData = _unzippedData
                        };

                        _printWorkflowService.Print(options);
                    }).RunWorkerAsync();

                // Set right after the worker starts, before the workflow has finished.
                SetMessageStatus("Sent to printer: " + selectedPrinter);
            }
            catch (Exception ex)
            {
                // Catches only what is thrown on the UI thread while logging and starting the
                // worker.
                _appLog.PrintFailed(
                    $"Printing failed: {ex.Message}",
                    ex,
                    selectedPrinter,
                    _pdfDocumentService.OriginalPdfDocument?.PageCount,
                    GetCurrentUuid());
                ShowErrorMessage("Printing failed: " + ex.Message, "Print Error");
            }
        }

        private string GetDuplexOrientation()
        {
            // Checked means "vertical"; unchecked means "default", which is also logged when
            // duplex is off.
            return DublexPrinterChecker.Checked ? "vertical" : "default";
        }

        private void ToggleUIControls(bool enabled)
        {
            DownloadBtn.Enabled = enabled;
            PrintPDfBtn.Enabled = enabled;
            PasteCodeBtn.Enabled = enabled;
            DownloadKey.Enabled = enabled;
            PrinterList.Enabled = enabled;
            PageRangeTextBox.Enabled = enabled;
        }

        /// <summary>
        /// Invoke is synchronous: a worker calling this waits until the UI thread has run the
        /// action.
        /// </summary>
        private void InvokeIfRequired(Action action)
        {
            if (InvokeRequired)
                Invoke(action);
            else
                action();
        }

        private void SetMessageStatus(string message)
        {
            InvokeIfRequired(() => MessagesStatus.Text = message);
        }

        private void SetPrintButtonEnabled(bool enabled)
        {
            InvokeIfRequired(() => PrintPDfBtn.Enabled = enabled);
        }

        private void ShowWarningMessage(string message, string title = "Warning")
        {
            MessageBox.Show(
                message,
                title,
                MessageBoxButtons.OK,
                MessageBoxIcon.Warning);
        }

        private void ShowErrorMessage(string message, string title = "Error")
        {
            MessageBox.Show(
                message,
                title,
                MessageBoxButtons.OK,
                MessageBoxIcon.Error);
        }

        /// <summary>
        /// The trimmed key text, or null when blank. It is read live from the text box and passed
        /// to each log call.
        /// </summary>
        private string GetCurrentUuid()
        {
            return string.IsNullOrWhiteSpace(DownloadKey.Text)
                ? null
                : DownloadKey.Text.Trim();
        }

        private bool ValidateDownloadKey()
        {
            if (string.IsNullOrWhiteSpace(DownloadKey.Text))
            {
                ShowWarningMessage("Please enter a valid download key.", "Invalid Input");
                return false;
            }
            return true;
        }

        private bool ValidatePrinterSelection()
        {
            if (PrinterList.SelectedItem == null)
            {
                ShowWarningMessage("Please select a printer.", "Printer Not Selected");
                return false;
            }
            return true;
        }

        private bool ValidatePdfDocument()
        {
            if (_pdfDocumentService.OriginalPdfDocument == null)
            {
                ShowErrorMessage("No PDF loaded to print.", "Print Error");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Progress reporting is always enabled; the completion and progress handlers are attached
        /// only when given.
        /// </summary>
        private BackgroundWorker CreateBackgroundWorker(
            DoWorkEventHandler doWork,
            RunWorkerCompletedEventHandler completed = null,
            ProgressChangedEventHandler progressChanged = null)
        {
            var worker = new BackgroundWorker();
            worker.DoWork += doWork;
            worker.WorkerReportsProgress = true;

            if (completed != null)
                worker.RunWorkerCompleted += completed;
            if (progressChanged != null)
                worker.ProgressChanged += progressChanged;

            return worker;
        }

        /// <summary>
        /// Logs the selection with its index and the list size. Nothing is logged when the
        /// selection is cleared.
        /// </summary>
        private void OnPrinterSelected(object sender, EventArgs e)
        {
            if (PrinterList.SelectedItem != null)
            {
                string selectedPrinter = PrinterList.SelectedItem.ToString();
                _appLog.PrinterSelected(
                    selectedPrinter,
                    PrinterList.SelectedIndex,
                    PrinterList.Items.Count,
                    GetCurrentUuid());
            }
        }
        private void PasteCodeBtn_Click(object sender, EventArgs e)
        {
            try
            {
                // Clipboard calls need the STA UI thread and can throw while another program holds
                // the clipboard; that case goes to the catch below.
                if (Clipboard.ContainsText())
                {
                    // Replaces the whole key with the clipboard text as it is, untrimmed.
                    // GetCurrentUuid trims it when read.
                    DownloadKey.Text = Clipboard.GetText();
                }
                else
                {
                    ShowWarningMessage("Clipboard does not contain text.", "Paste Error");
                }
            }
            catch (Exception ex)
            {
                _appLog.PasteFailed(ex, GetCurrentUuid());
                ShowErrorMessage($"Failed to paste from clipboard: {ex.Message}", "Paste Error");
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
                components.Dispose();
            // Only managed owners are released here: the telemetry queue, the loaded documents and
            // the current download service.
            if (disposing)
            {
                _telemetryQueue?.Dispose();
                _pdfDocumentService?.Dispose();
                ((IDisposable)_downloadService)?.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout: three anchored group boxes for download, preview and print settings,
        /// filling the 884x691 client area. Its title and size limits are overridden afterwards by
        /// ConfigureForm.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(Main));
            DownloadGroupBox = new GroupBox();
            PasteCodeBtn = new Button();
            DownloadBtn = new Button();
            DownloadKey = new TextBox();
            progressBar = new ProgressBar();
            DownloadKeyLabel = new Label();
            PreviewGroupBox = new GroupBox();
            label1 = new Label();
            MessagesStatus = new TextBox();
            pdfViewer = new PdfViewer();
            PrintGroupBox = new GroupBox();
            label2 = new Label();
            PrinterList = new ComboBox();
            PrintPDfBtn = new Button();
            DublexPrinterChecker = new CheckBox();
            PageRangeLabel = new Label();
            PageRangeTextBox = new TextBox();
            PageRangeHintLabel = new Label();
            DownloadGroupBox.SuspendLayout();
            PreviewGroupBox.SuspendLayout();
            PrintGroupBox.SuspendLayout();
            SuspendLayout();
            // 
            // DownloadGroupBox
            // 
            DownloadGroupBox.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            DownloadGroupBox.Controls.Add(PasteCodeBtn);
            DownloadGroupBox.Controls.Add(DownloadBtn);
            DownloadGroupBox.Controls.Add(DownloadKey);
            DownloadGroupBox.Controls.Add(progressBar);
            DownloadGroupBox.Controls.Add(DownloadKeyLabel);
            DownloadGroupBox.Font = new Font("Segoe UI", 9.75F, FontStyle.Bold, GraphicsUnit.Point);
            DownloadGroupBox.Location = new Point(16, 12);
            DownloadGroupBox.Name = "DownloadGroupBox";
            DownloadGroupBox.Padding = new Padding(12);
            DownloadGroupBox.Size = new Size(852, 106);
            DownloadGroupBox.TabIndex = 0;
            DownloadGroupBox.TabStop = false;
            DownloadGroupBox.Text = "Download";
            // 
            // PasteCodeBtn
            // 
            PasteCodeBtn.AccessibleDescription = "PasteCodeBtn";
            PasteCodeBtn.AccessibleName = "PasteCodeBtn";
            PasteCodeBtn.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            PasteCodeBtn.Font = new Font("Segoe UI", 9.75F, FontStyle.Regular, GraphicsUnit.Point);
            PasteCodeBtn.Location = new Point(640, 31);
            PasteCodeBtn.Name = "PasteCodeBtn";
            PasteCodeBtn.Size = new Size(92, 30);
            PasteCodeBtn.TabIndex = 2;
            PasteCodeBtn.Text = "Paste";
            PasteCodeBtn.UseVisualStyleBackColor = true;
            PasteCodeBtn.Click += PasteCodeBtn_Click;
            // 
            // DownloadBtn
            // 
            DownloadBtn.AccessibleDescription = "DownloadBtn";
            DownloadBtn.AccessibleName = "DownloadBtn";
            DownloadBtn.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            DownloadBtn.BackColor = Color.FromArgb(0, 120, 215);
            DownloadBtn.FlatAppearance.BorderSize = 0;
            DownloadBtn.FlatStyle = FlatStyle.Flat;
            DownloadBtn.Font = new Font("Segoe UI", 9.75F, FontStyle.Bold, GraphicsUnit.Point);
            DownloadBtn.ForeColor = Color.White;
            DownloadBtn.Location = new Point(738, 31);
            DownloadBtn.Name = "DownloadBtn";
            DownloadBtn.Size = new Size(99, 30);
            DownloadBtn.TabIndex = 3;
            DownloadBtn.Text = "Load PDF";
            DownloadBtn.UseVisualStyleBackColor = false;
            DownloadBtn.Click += DownloadBtn_Click;
            // 
            // DownloadKey
            // 
            DownloadKey.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            DownloadKey.Font = new Font("Segoe UI", 10F, FontStyle.Regular, GraphicsUnit.Point);
            DownloadKey.Location = new Point(115, 34);
            DownloadKey.Name = "DownloadKey";
            DownloadKey.PasswordChar = '*';
            DownloadKey.Size = new Size(519, 25);
            DownloadKey.TabIndex = 1;
            // 
            // progressBar
            // 
            progressBar.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            progressBar.Location = new Point(115, 69);
            progressBar.Name = "progressBar";
            progressBar.Size = new Size(722, 18);
            progressBar.TabIndex = 4;
            // 
            // DownloadKeyLabel
            // 
            DownloadKeyLabel.AutoSize = true;
            DownloadKeyLabel.Font = new Font("Segoe UI", 9.75F, FontStyle.Regular, GraphicsUnit.Point);
            DownloadKeyLabel.Location = new Point(15, 37);
            DownloadKeyLabel.Name = "DownloadKeyLabel";
            DownloadKeyLabel.Size = new Size(90, 17);
            DownloadKeyLabel.TabIndex = 0;
            DownloadKeyLabel.Text = "Download key";
            // 
            // PreviewGroupBox
            // 
            PreviewGroupBox.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            PreviewGroupBox.Controls.Add(label1);
            PreviewGroupBox.Controls.Add(MessagesStatus);
            PreviewGroupBox.Controls.Add(pdfViewer);
            PreviewGroupBox.Font = new Font("Segoe UI", 9.75F, FontStyle.Bold, GraphicsUnit.Point);
            PreviewGroupBox.Location = new Point(16, 124);
            PreviewGroupBox.Name = "PreviewGroupBox";
            PreviewGroupBox.Padding = new Padding(12);
            PreviewGroupBox.Size = new Size(852, 427);
            PreviewGroupBox.TabIndex = 1;
            PreviewGroupBox.TabStop = false;
            PreviewGroupBox.Text = "Preview";
            // 
            // label1
            // 
            label1.AutoSize = true;
            label1.Font = new Font("Segoe UI", 9F, FontStyle.Regular, GraphicsUnit.Point);
            label1.ForeColor = Color.DimGray;
            label1.Location = new Point(15, 29);
            label1.Name = "label1";
            label1.Size = new Size(218, 15);
            label1.TabIndex = 0;
            label1.Text = "Loaded document preview appears here";
            // 
            // MessagesStatus
            // 
            MessagesStatus.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            MessagesStatus.BackColor = Color.White;
            MessagesStatus.BorderStyle = BorderStyle.FixedSingle;
            MessagesStatus.Font = new Font("Segoe UI", 9.75F, FontStyle.Regular, GraphicsUnit.Point);
            MessagesStatus.Location = new Point(15, 388);
            MessagesStatus.Name = "MessagesStatus";
            MessagesStatus.ReadOnly = true;
            MessagesStatus.Size = new Size(822, 25);
            MessagesStatus.TabIndex = 2;
            // 
            // pdfViewer
            // 
            pdfViewer.AccessibleDescription = "pdfViewer";
            pdfViewer.AccessibleName = "pdfViewer";
            pdfViewer.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            pdfViewer.BorderStyle = BorderStyle.FixedSingle;
            pdfViewer.DefaultPrintMode = PdfPrintMode.CutMargin;
            pdfViewer.Location = new Point(15, 50);
            pdfViewer.Name = "pdfViewer";
            pdfViewer.ShowBookmarks = false;
            pdfViewer.ShowToolbar = false;
            pdfViewer.Size = new Size(822, 326);
            pdfViewer.TabIndex = 1;
            // 
            // PrintGroupBox
            // 
            PrintGroupBox.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            PrintGroupBox.Controls.Add(label2);
            PrintGroupBox.Controls.Add(PrinterList);
            PrintGroupBox.Controls.Add(PrintPDfBtn);
            PrintGroupBox.Controls.Add(DublexPrinterChecker);
            PrintGroupBox.Controls.Add(PageRangeLabel);
            PrintGroupBox.Controls.Add(PageRangeTextBox);
            PrintGroupBox.Controls.Add(PageRangeHintLabel);
            PrintGroupBox.Font = new Font("Segoe UI", 9.75F, FontStyle.Bold, GraphicsUnit.Point);
            PrintGroupBox.Location = new Point(16, 557);
            PrintGroupBox.Name = "PrintGroupBox";
            PrintGroupBox.Padding = new Padding(12);
            PrintGroupBox.Size = new Size(852, 122);
            PrintGroupBox.TabIndex = 2;
            PrintGroupBox.TabStop = false;
            PrintGroupBox.Text = "Print Settings";
            // 
            // label2
            // 
            label2.AutoSize = true;
            label2.Font = new Font("Segoe UI", 9.75F, FontStyle.Regular, GraphicsUnit.Point);
            label2.Location = new Point(15, 31);
            label2.Name = "label2";
            label2.Size = new Size(46, 17);
            label2.TabIndex = 0;
            label2.Text = "Printer";
            // 
            // PrinterList
            // 
            PrinterList.AccessibleDescription = "PrinterList";
            PrinterList.AccessibleName = "PrinterList";
            PrinterList.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            PrinterList.DropDownStyle = ComboBoxStyle.DropDownList;
            PrinterList.Font = new Font("Segoe UI", 10F, FontStyle.Regular, GraphicsUnit.Point);
            PrinterList.FormattingEnabled = true;
            PrinterList.Location = new Point(115, 28);
            PrinterList.Name = "PrinterList";
            PrinterList.Size = new Size(563, 25);
            PrinterList.TabIndex = 1;
            // 
            // PrintPDfBtn
            // 
            PrintPDfBtn.AccessibleDescription = "PrintPDfBtn";
            PrintPDfBtn.AccessibleName = "PrintPDfBtn";
            PrintPDfBtn.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            PrintPDfBtn.BackColor = Color.FromArgb(16, 124, 16);
            PrintPDfBtn.FlatAppearance.BorderSize = 0;
            PrintPDfBtn.FlatStyle = FlatStyle.Flat;
            PrintPDfBtn.Font = new Font("Segoe UI", 9.75F, FontStyle.Bold, GraphicsUnit.Point);
            PrintPDfBtn.ForeColor = Color.White;
            PrintPDfBtn.Location = new Point(694, 27);
            PrintPDfBtn.Name = "PrintPDfBtn";
            PrintPDfBtn.Size = new Size(143, 31);
            PrintPDfBtn.TabIndex = 2;
            PrintPDfBtn.Text = "Print";
            PrintPDfBtn.UseVisualStyleBackColor = false;
            PrintPDfBtn.Click += PrintPDfBtn_Click;
            // 
            // DublexPrinterChecker
            // 
            DublexPrinterChecker.AccessibleDescription = "DublexPrinterChecker";
            DublexPrinterChecker.AccessibleName = "DublexPrinterChecker";
            DublexPrinterChecker.AutoSize = true;
            DublexPrinterChecker.Font = new Font("Segoe UI", 9.75F, FontStyle.Regular, GraphicsUnit.Point);
            DublexPrinterChecker.Location = new Point(115, 90);
            DublexPrinterChecker.Name = "DublexPrinterChecker";
            DublexPrinterChecker.Size = new Size(197, 21);
            DublexPrinterChecker.TabIndex = 6;
            DublexPrinterChecker.Text = "Enable double-sided printing";
            DublexPrinterChecker.UseVisualStyleBackColor = true;
            // 
            // PageRangeLabel
            // 
            PageRangeLabel.AutoSize = true;
            PageRangeLabel.Font = new Font("Segoe UI", 9.75F, FontStyle.Regular, GraphicsUnit.Point);
            PageRangeLabel.Location = new Point(15, 66);
            PageRangeLabel.Name = "PageRangeLabel";
            PageRangeLabel.Size = new Size(43, 17);
            PageRangeLabel.TabIndex = 3;
            PageRangeLabel.Text = "Pages";
            // 
            // PageRangeTextBox
            // 
            PageRangeTextBox.AccessibleDescription = "PageRangeTextBox";
            PageRangeTextBox.AccessibleName = "PageRangeTextBox";
            PageRangeTextBox.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            PageRangeTextBox.Font = new Font("Segoe UI", 10F, FontStyle.Regular, GraphicsUnit.Point);
            PageRangeTextBox.Location = new Point(115, 63);
            PageRangeTextBox.Name = "PageRangeTextBox";
            PageRangeTextBox.Size = new Size(563, 25);
            PageRangeTextBox.TabIndex = 4;
            // 
            // PageRangeHintLabel
            // 
            PageRangeHintLabel.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            PageRangeHintLabel.AutoSize = true;
            PageRangeHintLabel.Font = new Font("Segoe UI", 8.25F, FontStyle.Regular, GraphicsUnit.Point);
            PageRangeHintLabel.ForeColor = Color.DimGray;
            PageRangeHintLabel.Location = new Point(691, 68);
            PageRangeHintLabel.Name = "PageRangeHintLabel";
            PageRangeHintLabel.Size = new Size(111, 13);
            PageRangeHintLabel.TabIndex = 5;
            PageRangeHintLabel.Text = "Example: 1-3, 5, 8-10";
            // 
            // Main
            // 
            AutoScaleDimensions = new SizeF(7F, 15F);
            AutoScaleMode = AutoScaleMode.Font;
            BackColor = Color.FromArgb(245, 247, 250);
            ClientSize = new Size(884, 691);
            Controls.Add(DownloadGroupBox);
            Controls.Add(PreviewGroupBox);
            Controls.Add(PrintGroupBox);
            Font = new Font("Segoe UI", 9F, FontStyle.Regular, GraphicsUnit.Point);
            Icon = (Icon)resources.GetObject("$this.Icon");
            MinimumSize = new Size(560, 420);
            Name = "Main";
            StartPosition = FormStartPosition.CenterScreen;
            Text = "Printer Agent";
            Load += Main_Load;
            DownloadGroupBox.ResumeLayout(false);
            DownloadGroupBox.PerformLayout();
            PreviewGroupBox.ResumeLayout(false);
            PreviewGroupBox.PerformLayout();
            PrintGroupBox.ResumeLayout(false);
            PrintGroupBox.PerformLayout();
            ResumeLayout(false);
        }
    }
}
