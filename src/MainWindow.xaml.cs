/*
 * Runs the slideshow on a System.Timers.Timer. Pressing M sizes the window, loads the picture list
 * and starts a 6-second timer; each tick rescans the folder and, on the UI thread, adds the next
 * picture as a cell that flies in, holds at the centre and settles in a grid slot given by its
 * index in allGrids. Once a page is full, every cell rotates out and the page counter advances;
 * after the last picture every cell shrinks away and both counters reset. During either exit the
 * timer is off, and the storyboard's Completed handler clears the canvas and lists and restarts
 * it.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Timers;

namespace Kioskl
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Base directory with every "\bin" and "\Debug" removed, so an output folder ending in
        /// bin\Debug maps to the project folder that StartIt reads the background picture from.
        /// </summary>
        private static string pathApplication = AppDomain.CurrentDomain.BaseDirectory.Replace("\\bin", "").Replace("\\Debug", "");

        /// <summary>
        /// Kept in step with the canvas children: addImageOnCanvas adds or inserts at the same
        /// index in all three, and addFlyInAnimation reads a cell's slot from its index in
        /// allGrids.
        /// </summary>
        private List<Image> allImages = new List<Image>();
        private List<Grid> allGrids = new List<Grid>();

        /// <summary>
        /// Index into GlobalVars.imagesAll of the next picture to show; it counts across pages and
        /// returns to 0 only after the whole list has played.
        /// </summary>
        private int curImg;
        private int pageCount;
        /// <summary>
        /// Cells per page, IMAGES_IN_ROW times IMAGES_IN_COL; curImg reaching a multiple of it ends
        /// the page.
        /// </summary>
        private int pageSize;

        private bool isFullScreen = false;

        /// <summary>
        /// Tick interval of mainTimer; at 6 seconds it outlasts the 5-second fly-in of Storyboard1,
        /// so each cell has landed before the next is added.
        /// </summary>
        private TimeSpan ANIMATION_DURATION_NEW_IMAGE = TimeSpan.FromSeconds(6);
        /// <summary>
        /// Page number since the last restart; t_Elapsed subtracts curPage * pageSize from curImg
        /// to get the slot on the current page.
        /// </summary>
        private int curPage = 0;
        private double IMAGE_WIDTH = 0;
        private double IMAGE_HEIGHT = 0;

        private double IMAGE_HEIGHT_PADDING = 0;
        private double IMAGE_WIDTH_PADDING = 0;

        private int IMAGES_IN_ROW;
        private int IMAGES_IN_COL;
        private int IMAGES_ROWS;

        private int SPACE_BETWEEN_IMAGES_ROW = 4;
        

        Timer mainTimer;

        private Random r = new Random();
        /// <summary>
        /// Set once a page-clear has started, so that the tick after st3_Completed, where curImg is
        /// still a multiple of pageSize, adds a picture instead of clearing again.
        /// </summary>
        private bool pageChanged = false;

        public MainWindow()
        {
            InitializeComponent();

            MessageBox.Show("Arraste a janela que irá aparecer para a tela estendida. Em seguida pressione M para iniciar e maximizar a apresentação de imagens. Para sair, pressione ESC.");
        }

        private void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            
        }

        /// <summary>
        /// Derives cell size and grid shape from the window's ActualWidth and ActualHeight, which
        /// unlike Width and Height give the maximized size in full screen, and the per-row
        /// count from the command line; Convert.ToInt16 throws if that count is not a number. For
        /// an 800 x 450 window and 4 per row: canvas 780 x 430, cell 780 / 4 - 4 = 191 square, 4
        /// columns, floor(430 / 191) = 2 rows, vertical padding (430 - 382) / 3 = 16, horizontal
        /// padding (780 - 764) / 4 = 4, pageSize 8.
        /// </summary>
        private void calculateScreenLayouts()
        {
            // Leaves room for the canvas's 10-unit margin on each side.
            galleryWrapPanel.Width = this.ActualWidth - 20;
            galleryWrapPanel.Height = this.ActualHeight - 20;

            IMAGE_WIDTH = galleryWrapPanel.Width / Convert.ToInt16(GlobalVars.imagesPerRow) - SPACE_BETWEEN_IMAGES_ROW;
            IMAGE_HEIGHT = IMAGE_WIDTH;


            // Usually gives back the per-row count, since the 4-unit gap makes each cell slightly
            // narrower than Width divided by that count.
            IMAGES_IN_ROW = (int)(galleryWrapPanel.Width / IMAGE_WIDTH);
            // At least one row, so pageSize is not 0 when a cell is taller than the canvas.
            IMAGES_IN_COL = Math.Max(1, (int)(Math.Floor(galleryWrapPanel.Height / IMAGE_HEIGHT)));

            // The leftover height is spread over the gaps above, between and below the rows; the
            // leftover width is divided by the column count.
            IMAGE_HEIGHT_PADDING = (galleryWrapPanel.Height - (IMAGE_HEIGHT * IMAGES_IN_COL)) / (IMAGES_IN_COL + 1);
            IMAGE_WIDTH_PADDING = (galleryWrapPanel.Width - (IMAGE_WIDTH * IMAGES_IN_ROW)) / IMAGES_IN_ROW;
            
            IMAGES_ROWS = IMAGES_IN_COL;

            pageSize = IMAGES_IN_ROW * IMAGES_IN_COL;

            updatePageVals();
        }

        /// <summary>
        /// Page count for the current list, rounded up: 10 pictures at 8 per page give 2.
        /// </summary>
        private void updatePageVals() {

            pageCount = (int)(Math.Ceiling((double)GlobalVars.imagesAll.Count / pageSize));

        }
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {

        }

        private void t_Elapsed(object sender, ElapsedEventArgs e)
        {

            // Stop here when checkNextPage has queued a page-clear or restart animation; the timer
            // stays off until that finishes.
            if (checkNextPage() == false) return;           

            if(curImg<GlobalVars.imagesAll.Count)
            {
                // Elapsed is raised on a thread-pool thread, so the cell is built through the
                // Dispatcher; curImg is read and advanced inside this callback on the UI thread.
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    // With curImg 9, curPage 1 and pageSize 8 the picture goes to slot 1 of the
                    // page.
                    addImageOnCanvas(GlobalVars.imagesAll[curImg], curImg - (curPage * pageSize), -1);
                    curImg++;                    
                }));
            }
            else
            {                             

            }
        }

        /// <summary>
        /// Builds one cell: a Grid of cell size holding the picture, stretched to fill, and a white
        /// centred TextBlock at the top with no text set. An idxNew of -1 appends the cell; any
        /// other value inserts it at that position in the canvas and both lists, which shifts the
        /// indices, and so the slots, of later cells.
        /// </summary>
        public void addImageOnCanvas(string img, int idx, int idxNew)
        {
            Grid imgGridFocus = new Grid();
            imgGridFocus.Width = IMAGE_WIDTH;
            imgGridFocus.Height = IMAGE_HEIGHT;

            Image imgFocus = new Image();

            // loadImg returns null if all its attempts fail, leaving this cell's image empty.
            imgFocus.Source = GlobalVars.loadImg(img, 32);
            imgFocus.Tag = img;
            imgFocus.Stretch = Stretch.Fill;
            imgGridFocus.Children.Add(imgFocus);

            TextBlock valFocus = new TextBlock();
            valFocus.TextAlignment = TextAlignment.Center;
            valFocus.VerticalAlignment = VerticalAlignment.Top;
            valFocus.HorizontalAlignment = HorizontalAlignment.Center;
            valFocus.Foreground = Brushes.White;
            valFocus.FontSize = 14;

            imgGridFocus.Children.Add(valFocus);

            // The transforms must exist before addFlyInAnimation, whose storyboard paths index
            // into this group.
            addTransformGroup(imgGridFocus, imgFocus);

            if (idxNew == -1)
            {
                galleryWrapPanel.Children.Add(imgGridFocus);
                allImages.Add(imgFocus);
                allGrids.Add(imgGridFocus);
            }
            else
            {
                galleryWrapPanel.Children.Insert(idxNew, imgGridFocus);
                allImages.Insert(idxNew, imgFocus);
                allGrids.Insert(idxNew, imgGridFocus);
            }

            addFlyInAnimation(imgGridFocus);
        }


        /// <summary>
        /// Child order is fixed by the storyboard property paths: index 0 scale (Storyboard2), 2
        /// rotate (Storyboard3), 3 translate (Storyboard1); the untouched skew at 1 holds those
        /// positions.
        /// </summary>
        private void addTransformGroup(UIElement cell, FrameworkElement img)
        {
            TransformGroup mainTransformGroup = new TransformGroup();
            
            ScaleTransform scaleTrans = new ScaleTransform();
            // Scale and rotate pivot on the cell centre, taken from the cell size current when the
            // cell is built.
            scaleTrans.CenterX = IMAGE_WIDTH / 2;
            scaleTrans.CenterY = IMAGE_HEIGHT / 2;
            mainTransformGroup.Children.Add(scaleTrans);

            SkewTransform skewTrans = new SkewTransform();
            mainTransformGroup.Children.Add(skewTrans);

            RotateTransform rotateTrans = new RotateTransform(0, IMAGE_WIDTH / 2, IMAGE_HEIGHT / 2);
            mainTransformGroup.Children.Add(rotateTrans);

            TranslateTransform translateTrans = new TranslateTransform();
            mainTransformGroup.Children.Add(translateTrans);

            string name = "q" + r.Next().ToString() + "z" + r.Next().ToString();
            img.SetValue(Image.NameProperty, name);

            cell.RenderTransform = mainTransformGroup;

        }

        private void resetRenderTransform(UIElement element)
        {
            // The storyboards' paths index TransformGroup children, so they cannot resolve against
            // an element reset this way.
            element.RenderTransform = Transform.Identity;
        }

        private void setImagePos(UIElement element, double x, double y)
        {
            // Cells built by addImageOnCanvas leave Left and Top unset, at 0, and are placed by
            // their translate transform instead.
            Canvas.SetLeft(element, x);
            Canvas.SetTop(element, y);
        }

        /// <summary>
        /// Reuses the single Storyboard1 resource: retargets it to the new cell and overwrites its
        /// key-frame values before Begin. The cell starts at the canvas's bottom-right corner,
        /// glides to the centre in the first second while fading in, holds there until 4 s, then
        /// moves to its slot by 5 s. Because the cell sits at Canvas 0,0, the final translate
        /// values are its slot's coordinates.
        /// </summary>
        private void addFlyInAnimation(FrameworkElement cell)
        {
            Storyboard flyInAnim = (Storyboard)this.Resources["Storyboard1"];

            Storyboard.SetTarget(flyInAnim, cell);

            double slotX;
            double slotY;

            // The cell must already be in allGrids. Row is curidx / IMAGES_IN_ROW; Y adds
            // IMAGE_HEIGHT_PADDING times the rows now in use, ceil(allImages.Count /
            // IMAGES_IN_ROW), not the row index: with 191-unit cells, padding 16, 4 per row and 6
            // cells, index 5 gets Y = 191 + 16 * 2 = 223.
            int curidx = allGrids.IndexOf(cell as Grid);

            //'fim do slide'
            slotY = (curidx / IMAGES_IN_ROW) * IMAGE_HEIGHT + (IMAGE_HEIGHT_PADDING * (Math.Ceiling((double)(allImages.Count) / IMAGES_IN_ROW)));
            // Column is the remainder of curidx by IMAGES_IN_ROW; index 5 at 4 per row with width
            // padding 4 is column 1, X = 1 * (191 + 4) = 195.
            slotX = (curidx - (curidx / IMAGES_IN_ROW) * (IMAGES_IN_ROW)) * (IMAGE_WIDTH + IMAGE_WIDTH_PADDING);


            DoubleAnimationUsingKeyFrames yAnim = (flyInAnim.Children[0] as DoubleAnimationUsingKeyFrames);
            DoubleAnimationUsingKeyFrames xAnim = (flyInAnim.Children[1] as DoubleAnimationUsingKeyFrames);

            // Key frames 0 to 3 sit at 0, 1, 4 and 5 seconds; the two middle ones hold the cell
            // centred on the canvas.
            yAnim.KeyFrames[0].Value = galleryWrapPanel.Height;
            yAnim.KeyFrames[1].Value = (galleryWrapPanel.Height - IMAGE_HEIGHT) / 2;
            yAnim.KeyFrames[2].Value = (galleryWrapPanel.Height - IMAGE_HEIGHT) / 2;
            yAnim.KeyFrames[3].Value = slotY;

            xAnim.KeyFrames[0].Value = galleryWrapPanel.Width;
            xAnim.KeyFrames[1].Value = (galleryWrapPanel.Width - IMAGE_WIDTH) / 2;
            xAnim.KeyFrames[2].Value = (galleryWrapPanel.Width - IMAGE_WIDTH) / 2;
            xAnim.KeyFrames[3].Value = slotX;

            flyInAnim.Begin();
        }

        /// <summary>
        /// Runs when Storyboard3 ends the page-clear: empties the canvas and both lists so new
        /// cells start again at slot 0, moves to the next page and restarts the timer, with
        /// pageChanged still set so the next tick adds a picture.
        /// </summary>
        private void st3_Completed(Object sender, EventArgs e)
        {
            galleryWrapPanel.Children.Clear();

            allGrids.Clear();
            allImages.Clear();

            curPage++;
            mainTimer.Enabled = true;
        }

        /// <summary>
        /// Runs when Storyboard2 ends after the last picture: clears everything and sets curImg and
        /// curPage to 0, so the next tick starts the list again from its first entry.
        /// </summary>
        private void st2_Completed(Object sender, EventArgs e)
        {
            galleryWrapPanel.Children.Clear();

            allGrids.Clear();
            allImages.Clear();

            curImg = 0;
            curPage = 0;
            mainTimer.Enabled = true;
        }

        /// <summary>
        /// Called from every tick, on the timer thread. It rescans the folder first, so pictures
        /// added meanwhile extend imagesAll and delay the restart. Returns true when t_Elapsed may
        /// add a picture, false when it has stopped the timer and queued an exit animation whose
        /// Completed handler restarts it. The end-of-list test comes first, so when the count is a
        /// multiple of pageSize the last page shrinks away instead of rotating.
        /// </summary>
        private bool checkNextPage()
        {
            bool bfirst;

            GlobalVars.fillImages();

            updatePageVals();

            // At the start of a cycle there is nothing to clear.
            if (curImg == 0) return true;

            // Captured by the queued callbacks below so the Completed handler is attached only
            // while handling the first cell.
            bfirst = true;

            if (curImg == GlobalVars.imagesAll.Count)
            {
                // Stays off until st2_Completed, so no picture is added during the 1-second exit.
                mainTimer.Enabled = false;

                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    // Storyboard2 is one shared resource, retargeted and begun for each cell in
                    // turn; it scales each cell to zero about its centre and fades it out.
                    foreach (Grid f in allGrids) { 
                        Storyboard shrinkAnim = (Storyboard)this.Resources["Storyboard2"];

                        Storyboard.SetTarget(shrinkAnim, f);

                        if (bfirst) { 
                            bfirst = false;
                            // The storyboard is shared, so an earlier cycle's handler is removed first.
                            shrinkAnim.Completed -= new EventHandler(st2_Completed);
                            shrinkAnim.Completed += new EventHandler(st2_Completed);
                        }

                        shrinkAnim.Begin();
                    }
                }));

                return false;
            }

            // With pageSize 8: at curImg 8 the page rotates out; after st3_Completed the next tick
            // sees pageChanged set, falls through, clears the flag and adds picture 8.
            if (curImg % pageSize == 0 && !pageChanged)
            {
                mainTimer.Enabled = false;
                pageChanged = true;
                this.Dispatcher.BeginInvoke(new Action(() =>
                {



                    foreach (Grid f in allGrids) { 
                        // Storyboard3 turns each cell 90 degrees about its centre while fading it.
                        Storyboard rotateAnim = (Storyboard)this.Resources["Storyboard3"];

                        Storyboard.SetTarget(rotateAnim, f);

                        if (bfirst) { 
                            bfirst = false;
                            // The storyboard is shared, so an earlier page's handler is removed first.
                            rotateAnim.Completed -= new EventHandler(st3_Completed);
                            rotateAnim.Completed += new EventHandler(st3_Completed);
                        }

                        rotateAnim.Begin();
                    }
                }));

                return false;
            }

            pageChanged = false;

            return true;
        }

        /// <summary>
        /// Escape closes the window. Each M press flips between full screen and the two-thirds
        /// window, then calls StartIt.
        /// </summary>
        private void Window_KeyUp_1(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Escape)
            {
                Close();
            }
            if (e.Key == System.Windows.Input.Key.M)
            {
                isFullScreen = !isFullScreen;

                resizeWindow(isFullScreen);
                StartIt();
            }
        }


        /// <summary>
        /// Loads the list, starts the timer, sets the background picture and computes the layout.
        /// The first tick comes one interval after Start, so the layout is ready before any cell is
        /// built.
        /// </summary>
        private void StartIt()
        {
            GlobalVars.fillImages();

            this.Loaded += new RoutedEventHandler(MainWindow_Loaded);

            // A later M press replaces the timer, so the previous one is stopped first.
            mainTimer?.Dispose();
            mainTimer = new Timer(ANIMATION_DURATION_NEW_IMAGE.TotalMilliseconds);
            mainTimer.Elapsed += new ElapsedEventHandler(t_Elapsed);
            mainTimer.Start();

            // Resolved under pathApplication, so the picture must sit in Resources\img below the
            // folder that path gives.
            BitmapImage backgroundBitmapImage = new BitmapImage(new Uri(pathApplication + @"Resources\img\bg_telao.png"));

            mainGrid.Background = new ImageBrush(backgroundBitmapImage);

            calculateScreenLayouts();

            resizeWindow(isFullScreen);
        }


        /// <summary>
        /// Full screen removes the border and maximizes the window on the monitor it is on;
        /// otherwise the border and normal state return and the window becomes two-thirds of the
        /// primary screen, so 1920 x 1080 gives 1267.2 x 712.8.
        /// </summary>
        public void resizeWindow(bool fullScreen)
        {
            if (fullScreen)
            {
                this.WindowStyle = WindowStyle.None;
                this.WindowState = WindowState.Maximized;
                this.ResizeMode = ResizeMode.NoResize;
            }
            else
            {
                this.WindowStyle = WindowStyle.SingleBorderWindow;
                this.WindowState = WindowState.Normal;
                this.ResizeMode = ResizeMode.NoResize;
                this.Width = System.Windows.SystemParameters.PrimaryScreenWidth * .66;
                this.Height = System.Windows.SystemParameters.PrimaryScreenHeight * .66;
            }
        }
    }
}
