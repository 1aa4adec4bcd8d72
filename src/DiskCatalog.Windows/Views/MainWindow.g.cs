#pragma warning disable 1591

using WinRT;

namespace DiskCatalog.Views
{
    /// <summary>
    /// MainWindow.
    /// </summary>
    public sealed partial class MainWindow : global::Microsoft.UI.Xaml.Window, global::Microsoft.UI.Xaml.Markup.IComponentConnector
    {
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2501")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public global::Microsoft.UI.Xaml.Markup.IComponentConnector GetBindingConnector(int connectionId, object target)
        {
            global::Microsoft.UI.Xaml.Markup.IComponentConnector returnValue = null;
            switch(connectionId)
            {
            case 32:
                {
                    global::Microsoft.UI.Xaml.Controls.Border element32 = target.As<global::Microsoft.UI.Xaml.Controls.Border>();
                    global::DiskCatalog.Views.MainWindow.MainWindow_obj32_Bindings bindings = new global::DiskCatalog.Views.MainWindow.MainWindow_obj32_Bindings();
                    returnValue = bindings;
                    bindings.SetDataRoot(element32.DataContext);
                    element32.DataContextChanged += bindings.DataContextChangedHandler;
                    global::Microsoft.UI.Xaml.DataTemplate.SetExtensionInstance(element32, bindings);
                    global::Microsoft.UI.Xaml.Markup.XamlBindingHelper.SetDataTemplateComponent(element32, bindings);
                }
                break;
            case 38:
                {
                    global::Microsoft.UI.Xaml.Controls.Border element38 = target.As<global::Microsoft.UI.Xaml.Controls.Border>();
                    global::DiskCatalog.Views.MainWindow.MainWindow_obj38_Bindings bindings = new global::DiskCatalog.Views.MainWindow.MainWindow_obj38_Bindings();
                    returnValue = bindings;
                    bindings.SetDataRoot(element38.DataContext);
                    element38.DataContextChanged += bindings.DataContextChangedHandler;
                    global::Microsoft.UI.Xaml.DataTemplate.SetExtensionInstance(element38, bindings);
                    global::Microsoft.UI.Xaml.Markup.XamlBindingHelper.SetDataTemplateComponent(element38, bindings);
                }
                break;
            case 48:
                {
                    global::Microsoft.UI.Xaml.Controls.Border element48 = target.As<global::Microsoft.UI.Xaml.Controls.Border>();
                    global::DiskCatalog.Views.MainWindow.MainWindow_obj48_Bindings bindings = new global::DiskCatalog.Views.MainWindow.MainWindow_obj48_Bindings();
                    returnValue = bindings;
                    bindings.SetDataRoot(element48.DataContext);
                    element48.DataContextChanged += bindings.DataContextChangedHandler;
                    global::Microsoft.UI.Xaml.DataTemplate.SetExtensionInstance(element48, bindings);
                    global::Microsoft.UI.Xaml.Markup.XamlBindingHelper.SetDataTemplateComponent(element48, bindings);
                }
                break;
            case 55:
                {
                    global::Microsoft.UI.Xaml.Controls.Grid element55 = target.As<global::Microsoft.UI.Xaml.Controls.Grid>();
                    global::DiskCatalog.Views.MainWindow.MainWindow_obj55_Bindings bindings = new global::DiskCatalog.Views.MainWindow.MainWindow_obj55_Bindings();
                    returnValue = bindings;
                    bindings.SetDataRoot(element55.DataContext);
                    element55.DataContextChanged += bindings.DataContextChangedHandler;
                    global::Microsoft.UI.Xaml.DataTemplate.SetExtensionInstance(element55, bindings);
                    global::Microsoft.UI.Xaml.Markup.XamlBindingHelper.SetDataTemplateComponent(element55, bindings);
                }
                break;
            case 94:
                {
                    global::Microsoft.UI.Xaml.Controls.Border element94 = target.As<global::Microsoft.UI.Xaml.Controls.Border>();
                    global::DiskCatalog.Views.MainWindow.MainWindow_obj94_Bindings bindings = new global::DiskCatalog.Views.MainWindow.MainWindow_obj94_Bindings();
                    returnValue = bindings;
                    bindings.SetDataRoot(element94.DataContext);
                    element94.DataContextChanged += bindings.DataContextChangedHandler;
                    global::Microsoft.UI.Xaml.DataTemplate.SetExtensionInstance(element94, bindings);
                    global::Microsoft.UI.Xaml.Markup.XamlBindingHelper.SetDataTemplateComponent(element94, bindings);
                }
                break;
            case 101:
                {
                    global::Microsoft.UI.Xaml.Controls.Border element101 = target.As<global::Microsoft.UI.Xaml.Controls.Border>();
                    global::DiskCatalog.Views.MainWindow.MainWindow_obj101_Bindings bindings = new global::DiskCatalog.Views.MainWindow.MainWindow_obj101_Bindings();
                    returnValue = bindings;
                    bindings.SetDataRoot(element101.DataContext);
                    element101.DataContextChanged += bindings.DataContextChangedHandler;
                    global::Microsoft.UI.Xaml.DataTemplate.SetExtensionInstance(element101, bindings);
                    global::Microsoft.UI.Xaml.Markup.XamlBindingHelper.SetDataTemplateComponent(element101, bindings);
                }
                break;
            case 111:
                {
                    global::Microsoft.UI.Xaml.Controls.Border element111 = target.As<global::Microsoft.UI.Xaml.Controls.Border>();
                    global::DiskCatalog.Views.MainWindow.MainWindow_obj111_Bindings bindings = new global::DiskCatalog.Views.MainWindow.MainWindow_obj111_Bindings();
                    returnValue = bindings;
                    bindings.SetDataRoot(element111.DataContext);
                    element111.DataContextChanged += bindings.DataContextChangedHandler;
                    global::Microsoft.UI.Xaml.DataTemplate.SetExtensionInstance(element111, bindings);
                    global::Microsoft.UI.Xaml.Markup.XamlBindingHelper.SetDataTemplateComponent(element111, bindings);
                }
                break;
            case 120:
                {
                    global::Microsoft.UI.Xaml.Controls.Grid element120 = target.As<global::Microsoft.UI.Xaml.Controls.Grid>();
                    global::DiskCatalog.Views.MainWindow.MainWindow_obj120_Bindings bindings = new global::DiskCatalog.Views.MainWindow.MainWindow_obj120_Bindings();
                    returnValue = bindings;
                    bindings.SetDataRoot(element120.DataContext);
                    element120.DataContextChanged += bindings.DataContextChangedHandler;
                    global::Microsoft.UI.Xaml.DataTemplate.SetExtensionInstance(element120, bindings);
                    global::Microsoft.UI.Xaml.Markup.XamlBindingHelper.SetDataTemplateComponent(element120, bindings);
                }
                break;
            case 130:
                {
                    global::Microsoft.UI.Xaml.Controls.Grid element130 = target.As<global::Microsoft.UI.Xaml.Controls.Grid>();
                    global::DiskCatalog.Views.MainWindow.MainWindow_obj130_Bindings bindings = new global::DiskCatalog.Views.MainWindow.MainWindow_obj130_Bindings();
                    returnValue = bindings;
                    bindings.SetDataRoot(element130.DataContext);
                    element130.DataContextChanged += bindings.DataContextChangedHandler;
                    global::Microsoft.UI.Xaml.DataTemplate.SetExtensionInstance(element130, bindings);
                    global::Microsoft.UI.Xaml.Markup.XamlBindingHelper.SetDataTemplateComponent(element130, bindings);
                }
                break;
            case 174:
                {
                    global::Microsoft.UI.Xaml.Controls.Border element174 = target.As<global::Microsoft.UI.Xaml.Controls.Border>();
                    global::DiskCatalog.Views.MainWindow.MainWindow_obj174_Bindings bindings = new global::DiskCatalog.Views.MainWindow.MainWindow_obj174_Bindings();
                    returnValue = bindings;
                    bindings.SetDataRoot(element174.DataContext);
                    element174.DataContextChanged += bindings.DataContextChangedHandler;
                    global::Microsoft.UI.Xaml.DataTemplate.SetExtensionInstance(element174, bindings);
                    global::Microsoft.UI.Xaml.Markup.XamlBindingHelper.SetDataTemplateComponent(element174, bindings);
                }
                break;
            }
            return returnValue;
        }

        private static readonly global::Microsoft.UI.Xaml.Media.SolidColorBrush _hoverBrush = new global::Microsoft.UI.Xaml.Media.SolidColorBrush(global::Windows.UI.Color.FromArgb(255, 208, 224, 240));
        private static readonly global::Microsoft.UI.Xaml.Media.SolidColorBrush _selectedBrush = new global::Microsoft.UI.Xaml.Media.SolidColorBrush(global::Windows.UI.Color.FromArgb(255, 184, 212, 240));

        private void OnScanProgress(global::DiskCatalog.Services.ScanProgress progress)
        {
            DispatcherQueue.TryEnqueue(() =>
            {
                if (progress.IsGeneratingThumbnails)
                {
                    ScanProgressText.Text = $"{progress.FilesScanned:N0} {_loc["Status_Files"]} | Miniatury";
                    ShowItemProgress(progress.ThumbnailsGenerated, progress.TotalImagesToProcess);
                    return;
                }
                if (progress.IsGeneratingAudioPreviews)
                {
                    ScanProgressText.Text = $"{progress.FilesScanned:N0} {_loc["Status_Files"]} | Audio";
                    ShowItemProgress(progress.AudioPreviewsGenerated, progress.TotalAudioToProcess);
                    return;
                }
                if (progress.IsGeneratingVideoThumbnails)
                {
                    ScanProgressText.Text = $"{progress.FilesScanned:N0} {_loc["Status_Files"]} | Wideo";
                    ShowItemProgress(progress.VideoThumbnailsGenerated, progress.TotalVideosToProcess);
                    return;
                }
                ScanProgressText.Text = $"{progress.FilesScanned:N0} {_loc["Status_Files"]}";
                HideItemProgress();
            });
        }

        private void OnAudioCdScanProgress(global::DiskCatalog.Services.ScanProgress progress)
        {
            DispatcherQueue.TryEnqueue(() =>
            {
                if (progress.IsGeneratingAudioPreviews)
                {
                    ScanProgressText.Text = _loc["AudioCD_GeneratingPreviews"];
                    ShowItemProgress(progress.AudioPreviewsGenerated, progress.TotalAudioToProcess);
                    return;
                }
                ScanProgressText.Text = $"{_loc["AudioCD_ScanningTracks"]} ({progress.FilesScanned})";
                HideItemProgress();
            });
        }

        private void ShowItemProgress(long done, long total)
        {
            ThumbnailProgressBar.Visibility = global::Microsoft.UI.Xaml.Visibility.Visible;
            ThumbnailProgressText.Visibility = global::Microsoft.UI.Xaml.Visibility.Visible;
            ThumbnailProgressBar.Value = total > 0 ? (double)done / total * 100d : 0d;
            ThumbnailProgressText.Text = $"{done}/{total}";
        }

        private void HideItemProgress()
        {
            ThumbnailProgressBar.Visibility = global::Microsoft.UI.Xaml.Visibility.Collapsed;
            ThumbnailProgressText.Visibility = global::Microsoft.UI.Xaml.Visibility.Collapsed;
        }

        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2501")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        private static class XamlBindingSetters
        {
            public static void Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(global::Microsoft.UI.Xaml.Controls.TextBlock obj, string value, string targetNullValue)
            {
                if (value == null && targetNullValue != null)
                {
                    value = targetNullValue;
                }
                obj.Text = value ?? global::System.String.Empty;
            }

            public static void Set_Microsoft_UI_Xaml_Controls_Image_Source(global::Microsoft.UI.Xaml.Controls.Image obj, global::Microsoft.UI.Xaml.Media.ImageSource value, string targetNullValue)
            {
                if (value == null && targetNullValue != null)
                {
                    value = (global::Microsoft.UI.Xaml.Media.ImageSource)(global::Microsoft.UI.Xaml.Markup.XamlBindingHelper.ConvertValue(typeof(global::Microsoft.UI.Xaml.Media.ImageSource), targetNullValue));
                }
                obj.Source = value;
            }

            public static void Set_Microsoft_UI_Xaml_FrameworkElement_Tag(global::Microsoft.UI.Xaml.FrameworkElement obj, object value, string targetNullValue)
            {
                if (value == null && targetNullValue != null)
                {
                    value = (object)(global::Microsoft.UI.Xaml.Markup.XamlBindingHelper.ConvertValue(typeof(object), targetNullValue));
                }
                obj.Tag = value;
            }

            public static void Set_Microsoft_UI_Xaml_UIElement_Visibility(global::Microsoft.UI.Xaml.UIElement obj, global::Microsoft.UI.Xaml.Visibility value)
            {
                obj.Visibility = value;
            }

            public static void Set_Microsoft_UI_Xaml_Controls_Panel_Background(global::Microsoft.UI.Xaml.Controls.Panel obj, global::Microsoft.UI.Xaml.Media.Brush value, string targetNullValue)
            {
                if (value == null && targetNullValue != null)
                {
                    value = (global::Microsoft.UI.Xaml.Media.Brush)(global::Microsoft.UI.Xaml.Markup.XamlBindingHelper.ConvertValue(typeof(global::Microsoft.UI.Xaml.Media.Brush), targetNullValue));
                }
                obj.Background = value;
            }

            public static void Set_Microsoft_UI_Xaml_Controls_TextBlock_Foreground(global::Microsoft.UI.Xaml.Controls.TextBlock obj, global::Microsoft.UI.Xaml.Media.Brush value, string targetNullValue)
            {
                if (value == null && targetNullValue != null)
                {
                    value = (global::Microsoft.UI.Xaml.Media.Brush)(global::Microsoft.UI.Xaml.Markup.XamlBindingHelper.ConvertValue(typeof(global::Microsoft.UI.Xaml.Media.Brush), targetNullValue));
                }
                obj.Foreground = value;
            }
        };
    }
}

#pragma warning restore 1591

namespace DiskCatalog.Views
{
    /// <summary>
    /// MainWindow.
    /// </summary>
    public sealed partial class MainWindow : global::Microsoft.UI.Xaml.Window, global::Microsoft.UI.Xaml.Markup.IComponentConnector
    {
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2501")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::WinRT.WinRTRuntimeClassName("Microsoft.UI.Xaml.IDataTemplateExtension")]
        [global::WinRT.WinRTExposedType(typeof(WinRT.DiskCatalogVtableClasses.DiskCatalog_Views_DuplicateSearchDialog_DuplicateSearchDialog_obj8_BindingsWinRTTypeDetails))]
        private class MainWindow_obj32_Bindings : global::Microsoft.UI.Xaml.IDataTemplateExtension, global::Microsoft.UI.Xaml.Markup.IDataTemplateComponent, global::Microsoft.UI.Xaml.Markup.IComponentConnector, global::DiskCatalog.Views.MainWindow.IMainWindow_Bindings
        {
            private global::DiskCatalog.Models.SearchResult dataRoot;
            private bool initialized = false;
            private const int NOT_PHASED = -2147483648;
            private const int DATA_CHANGED = 1073741824;
            private bool removedDataContextHandler = false;
            private global::System.WeakReference obj32;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj33;
            private global::Microsoft.UI.Xaml.Controls.Image obj34;

            public MainWindow_obj32_Bindings()
            {
            }

             // IComponentConnector

            public void Connect(int connectionId, object target)
            {
                switch(connectionId)
                {
                case 32:
                    this.obj32 = new global::System.WeakReference(target.As<global::Microsoft.UI.Xaml.Controls.Border>());
                    break;
                case 33:
                    this.obj33 = target.As<global::Microsoft.UI.Xaml.Controls.TextBlock>();
                    break;
                case 34:
                    this.obj34 = target.As<global::Microsoft.UI.Xaml.Controls.Image>();
                    break;
                default:
                    break;
                }
            }
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2501")]
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public global::Microsoft.UI.Xaml.Markup.IComponentConnector GetBindingConnector(int connectionId, object target)
            {
                // MainWindow
                return null; 
            }

            public void DataContextChangedHandler(global::Microsoft.UI.Xaml.FrameworkElement sender, global::Microsoft.UI.Xaml.DataContextChangedEventArgs args)
            {
                if (SetDataRoot(args.NewValue))
                {
                    Update();
                }
            }

            // IDataTemplateComponent

            public bool ProcessBinding(uint phase)
            {
                throw new global::System.NotImplementedException();
            }

            public int ProcessBindings(global::Microsoft.UI.Xaml.Controls.ContainerContentChangingEventArgs args)
            {
                int nextPhase = -1;
                ProcessBindings(args.Item, args.ItemIndex, (int)args.Phase, out nextPhase);
                return nextPhase;
            }

            public void ResetTemplate()
            {
                Recycle();
            }

            public void ProcessBindings(global::System.Object item, int itemIndex, int phase, out int nextPhase)
            {
                nextPhase = -1;
                if (phase == 0)
                {
                    nextPhase = -1;
                    SetDataRoot(item);

                    if (!removedDataContextHandler)
                    {
                        removedDataContextHandler = true;
                        var element32 = obj32.Target as global::Microsoft.UI.Xaml.Controls.Border;
                        if (element32 != null)
                        {
                            element32.DataContextChanged -= DataContextChangedHandler;
                        }
                    }

                    initialized = true;
                }


                Update_((global::DiskCatalog.Models.SearchResult) item, 1 << (int)phase);

            }

            public void Recycle()
            {
            }

            // IMainWindow_Bindings

            public void Initialize()
            {
                if (!initialized)
                {
                    Update();
                }
            }
            
            public void Update()
            {
                Update_(this.dataRoot, NOT_PHASED);
                initialized = true;
            }

            public void StopTracking()
            {
            }


            public void DisconnectUnloadedObject(int connectionId)
            {
                throw new global::System.ArgumentException("No unloadable elements to disconnect.");
            }

            public bool SetDataRoot(object newDataRoot)
            {
                if (newDataRoot != null)
                {
                    this.dataRoot = newDataRoot.As<global::DiskCatalog.Models.SearchResult>();
                    return true;
                }
                return false;
            }
            private void Update_(global::DiskCatalog.Models.SearchResult obj, int phase)
            {
                if(obj != null)
                {
                    if((phase & (NOT_PHASED | DATA_CHANGED)) != 0)
                    {
                        this.Update_File(obj.File, phase);
                    }
                }
            }
            private void Update_File(global::DiskCatalog.Models.FileEntry obj, int phase)
            {
                if(obj != null)
                {
                    if((phase & (NOT_PHASED | DATA_CHANGED)) != 0)
                    {
                        this.Update_File_FileName(obj.FileName, phase);
                        this.Update_File_DisplayImagePath(obj.DisplayImagePath, phase);
                    }
                }
            }
            private void Update_File_FileName(string obj, int phase)
            {
                if((phase & (NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    global::DiskCatalog.Views.MainWindow.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj33, obj, null);
                }
            }
            private void Update_File_DisplayImagePath(string obj, int phase)
            {
                if((phase & (NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    global::DiskCatalog.Views.MainWindow.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Image_Source(obj34, (global::Microsoft.UI.Xaml.Media.ImageSource)global::Microsoft.UI.Xaml.Markup.XamlBindingHelper.ConvertValue(typeof(global::Microsoft.UI.Xaml.Media.ImageSource), obj), null);
                }
            }
        }
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2501")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::WinRT.WinRTRuntimeClassName("Microsoft.UI.Xaml.IDataTemplateExtension")]
        [global::WinRT.WinRTExposedType(typeof(WinRT.DiskCatalogVtableClasses.DiskCatalog_Views_DuplicateSearchDialog_DuplicateSearchDialog_obj8_BindingsWinRTTypeDetails))]
        private partial class MainWindow_obj38_Bindings : global::Microsoft.UI.Xaml.IDataTemplateExtension, global::Microsoft.UI.Xaml.Markup.IDataTemplateComponent, global::Microsoft.UI.Xaml.Markup.IComponentConnector, global::DiskCatalog.Views.MainWindow.IMainWindow_Bindings
        {
            private global::DiskCatalog.Models.SearchResult dataRoot;
            private bool initialized = false;
            private const int NOT_PHASED = -2147483648;
            private const int DATA_CHANGED = 1073741824;
            private bool removedDataContextHandler = false;
            private global::System.WeakReference obj38;
            private global::Microsoft.UI.Xaml.Controls.Button obj39;
            private global::Microsoft.UI.Xaml.Controls.Border obj40;
            private global::Microsoft.UI.Xaml.Controls.FontIcon obj41;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj42;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj43;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj44;

            public MainWindow_obj38_Bindings()
            {
            }

            // IComponentConnector

            public void Connect(int connectionId, object target)
            {
                switch(connectionId)
                {
                case 38:
                    this.obj38 = new global::System.WeakReference(target.As<global::Microsoft.UI.Xaml.Controls.Border>());
                    break;
                case 39:
                    this.obj39 = target.As<global::Microsoft.UI.Xaml.Controls.Button>();
                    break;
                case 40:
                    this.obj40 = target.As<global::Microsoft.UI.Xaml.Controls.Border>();
                    break;
                case 41:
                    this.obj41 = target.As<global::Microsoft.UI.Xaml.Controls.FontIcon>();
                    break;
                case 42:
                    this.obj42 = target.As<global::Microsoft.UI.Xaml.Controls.TextBlock>();
                    break;
                case 43:
                    this.obj43 = target.As<global::Microsoft.UI.Xaml.Controls.TextBlock>();
                    break;
                case 44:
                    this.obj44 = target.As<global::Microsoft.UI.Xaml.Controls.TextBlock>();
                    break;
                default:
                    break;
                }
            }
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2501")]
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public global::Microsoft.UI.Xaml.Markup.IComponentConnector GetBindingConnector(int connectionId, object target)
            {
                // MainWindow
                return null; 
            }

            public void DataContextChangedHandler(global::Microsoft.UI.Xaml.FrameworkElement sender, global::Microsoft.UI.Xaml.DataContextChangedEventArgs args)
            {
                if (SetDataRoot(args.NewValue))
                {
                    Update();
                }
            }

            // IDataTemplateComponent

            public bool ProcessBinding(uint phase)
            {
                throw new global::System.NotImplementedException();
            }

            public int ProcessBindings(global::Microsoft.UI.Xaml.Controls.ContainerContentChangingEventArgs args)
            {
                int nextPhase = -1;
                ProcessBindings(args.Item, args.ItemIndex, (int)args.Phase, out nextPhase);
                return nextPhase;
            }

            public void ResetTemplate()
            {
                Recycle();
            }

            public void ProcessBindings(global::System.Object item, int itemIndex, int phase, out int nextPhase)
            {
                nextPhase = -1;
                if (phase == 0)
                {
                    nextPhase = -1;
                    SetDataRoot(item);

                    if (!removedDataContextHandler)
                    {
                        removedDataContextHandler = true;
                        var element38 = obj38.Target as global::Microsoft.UI.Xaml.Controls.Border;
                        if (element38 != null)
                        {
                            element38.DataContextChanged -= DataContextChangedHandler;
                        }
                    }

                    initialized = true;
                }


                Update_((global::DiskCatalog.Models.SearchResult) item, 1 << (int)phase);

            }

            public void Recycle()
            {
            }

            // IMainWindow_Bindings

            public void Initialize()
            {
                if (!initialized)
                {
                    Update();
                }
            }
            
            public void Update()
            {
                Update_(this.dataRoot, NOT_PHASED);
                initialized = true;
            }

            public void StopTracking()
            {
            }


            public void DisconnectUnloadedObject(int connectionId)
            {
                throw new global::System.ArgumentException("No unloadable elements to disconnect.");
            }

            public bool SetDataRoot(object newDataRoot)
            {
                if (newDataRoot != null)
                {
                    this.dataRoot = newDataRoot.As<global::DiskCatalog.Models.SearchResult>();
                    return true;
                }
                return false;
            }
            private void Update_(global::DiskCatalog.Models.SearchResult obj, int phase)
            {
                if(obj != null)
                {
                    if((phase & (NOT_PHASED | DATA_CHANGED)) != 0)
                    {
                        this.Update_File(obj.File, phase);
                        this.Update_DiskName(obj.DiskName, phase);
                    }
                }
            }
        }
    }
}
