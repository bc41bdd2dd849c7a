/*
 * Main window of an archive browser. It fills a FolderTree from an archive opened through wfs, or
 * from files and folders on disk, and shows the current folder in dataGrid1. Extraction and
 * packing run on worker threads, and each job opens a Progress window and starts a 40 ms timer
 * that posts prog to the dispatcher. When the worker is done it posts progressWindowClose. The
 * fields path, source, dest, FileCount and Pak carry data between the UI thread and those workers.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using Microsoft.Win32;


namespace WFS_Commander
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// ExtractFolder counts this up on the worker thread and prog shows it; unpak and pak reset
        /// it at their start.
        /// </summary>
        static int FileCount = 0;
        enum Mode
        {
            free = 0,
            create,
            open,
            add
        };
        Mode mode;
        string name;
        string password;
        private Timer timer;
        /// <summary>
        /// source and dest are the entry and the disk path that ExtractFolder is writing, kept here
        /// for prog to display.
        /// </summary>
        string source;
        string dest;

        FolderTree ft = new FolderTree();
        public int pr = 0;
        Progress progressWindow = null;
        /// <summary>
        /// Chooses what prog shows: false for extraction, with FileCount, source and dest; true for
        /// packing, with the number and name of the file that wfs.dll reports.
        /// </summary>
        bool Pak = false;
        
        /// <summary>
        /// Root of the folder chosen in Button_Click_2. GetAllInFolder cuts every file path against
        /// it, not against the subfolder the file is in.
        /// </summary>
        DirectoryInfo dir;
       
        public MainWindow()
        {
            InitializeComponent();
        }
        private delegate void DispFunc();

        /// <summary>
        /// Timer callback on a pool thread. Window controls may only be touched on the UI thread,
        /// so it only queues prog there.
        /// </summary>
        private void update(Object ob)
        {
            DispFunc func = new DispFunc(prog);
            Dispatcher.BeginInvoke(func);
        }
        private void prog()
        {
            int pr = wfs.GetProgress();
            label1.Content = pr.ToString();
            if (progressWindow != null)
            {
                progressWindow.SetPr(pr);
                if (!Pak)
                {
                    progressWindow.SetCurFile(FileCount);
                    progressWindow.SetSrc(source);
                    progressWindow.SetDest(dest);
                }
                else
                {
                    progressWindow.SetCurFile(wfs.GetCurFileNum());
                    progressWindow.SetSrc(wfs.GetCFileName());
                    progressWindow.SetDest(name);
                }
            }
        }
        /// <summary>
        /// Opens an archive. It asks for the password, and on a successful Load it reads every
        /// entry's record and rebuilds the tree with each entry's index as num.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog op = new OpenFileDialog();
            op.InitialDirectory = Directory.GetCurrentDirectory();
            List<WFS_Commander.File> files = new List<WFS_Commander.File>();
            op.ShowDialog(this);
         if (op.FileName != "")
         {
                Pass pass = new Pass();
                pass.ShowDialog();
                if (wfs.Load(op.FileName, pass.password))
                {
                    
                    int fileCount = wfs.GetFilesCount();
                    WFS_Commander.File tFile;
                    for (int i = 0; i < fileCount; i++)
                    {
                        tFile = wfs.GetFileIn(i);
                        files.Add(tFile);
                    }
                    // The grid is unbound and the tree replaced only on success; after a failed
                    // load the old tree is shown again.
                    dataGrid1.ItemsSource = null;
                    ft = new FolderTree();
                    int c = 0;
                    foreach (WFS_Commander.File file in files)
                    {
                        // Entries read from the archive have no disk path, so fullname is empty; c
                        // is the entry's index in the archive.
                        ft.Add(file.path, "", file.size, file.packSize, c);
                        c++;
                    }
                }
                
                else
                {
                    MessageBox.Show(this, "Неверный пароль или архив поврежден.", "Ошибка", MessageBoxButton.OK, MessageBoxImage.Error);
                }
                dataGrid1.ItemsSource = ft.GetChilds();
                                
            }
        }

        /// <summary>
        /// Adds one disk file, by its bare file name, under the folder currently shown. The full
        /// disk path is kept in fullname for packing.
        /// </summary>
        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            OpenFileDialog op = new OpenFileDialog();
            op.InitialDirectory = Directory.GetCurrentDirectory();
            op.ShowDialog(this);
            if (op.FileName != "")
            {
                FileInfo fInf = new FileInfo(op.FileName);
                if (TooLarge(fInf))
                    return;
                dataGrid1.ItemsSource = null;
                // A pack size of 0 and num -1 mark the entry as not yet in an archive.
                ft.Add(op.SafeFileName, op.FileName, Convert.ToInt32(fInf.Length), 0, -1);
                dataGrid1.ItemsSource = ft.GetChilds();
            }
        }

        private void Button_Click_2(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.FolderBrowserDialog op = new System.Windows.Forms.FolderBrowserDialog();
            op.ShowDialog();
            if (op.SelectedPath !="")
            {
                dataGrid1.ItemsSource = null;
                // dir must be set before GetAllInFolder runs, because that method reads it for
                // every file.
                dir = new DirectoryInfo(op.SelectedPath);
                GetAllInFolder(dir);
                dataGrid1.ItemsSource = ft.GetChilds();
            }
        }
        /// <summary>
        /// Walks the subfolders first, then adds this folder's files. A folder appears in the tree
        /// only when it holds a file, since Add creates folders from file paths. If listing the
        /// subfolders throws, this folder's files are skipped too.
        /// </summary>
        void GetAllInFolder(DirectoryInfo di)
        {
            DirectoryInfo[] subDirs;
            try
            {
                subDirs = di.GetDirectories();
            }
            catch (Exception)
            {
                return;
            }
            foreach (DirectoryInfo diInfo in subDirs)
            {
                GetAllInFolder(diInfo);
            }
            FileInfo[] fInfo = di.GetFiles();

            foreach (FileInfo fI in fInfo)
            {
                if (TooLarge(fI))
                    continue;
                // The in-archive path starts at the chosen folder's own name, e.g.
                // C:\data\docs\a.txt with folder "docs" gives docs\a.txt.
                int pos = dir.FullName.Length - dir.Name.Length;
                string internalPath = fI.FullName.Substring(pos);
                ft.Add(internalPath, fI.FullName, Convert.ToInt32(fI.Length), 0, -1);
            }
        }

        /// <summary>
        /// Sizes are 32-bit, so a file of 2 GB or more is not added; the user is told which.
        /// </summary>
        bool TooLarge(FileInfo fI)
        {
            if (fI.Length <= int.MaxValue)
                return false;
            MessageBox.Show(this, "Файл больше 2 ГБ не добавлен: " + fI.FullName, "Ошибка", MessageBoxButton.OK, MessageBoxImage.Error);
            return true;
        }

     
        
        /// <summary>
        /// Sets the archive name and password used for packing; closing the dialog without OK makes
        /// both null.
        /// </summary>
        private void Button_Click_3(object sender, RoutedEventArgs e)
        {
            Create create = new Create();
            create.ShowDialog();
            name = create.name;
            password = create.password;
        }

        private void Button_Click_4(object sender, RoutedEventArgs e)
        {
            SaveFileDialog sfd = new SaveFileDialog();
            sfd.InitialDirectory = Directory.GetCurrentDirectory();
            if (dataGrid1.SelectedIndex == -1)
                return;
            // The grid rows come from GetChilds in the current folder's child order, so the
            // selected index maps to the same FolderElement.
            FolderElement fe = ft.getChild(dataGrid1.SelectedIndex);
            sfd.FileName = fe.name;
            // A cancelled dialog still holds the preset name, so only OK extracts.
            Nullable<bool> rez = sfd.ShowDialog();
            // name is set from the dialog whether or not it was confirmed, and Button_Click_6
            // later offers it as the default archive name.
            name = sfd.SafeFileName;
            if (rez == true && sfd.FileName != "")
            {
                Pak = false;

                progressWindow = new Progress();
                progressWindow.Show();
                progressWindow.SetPrTotalMax(wfs.GetFilesCount());

                timer = new Timer(update);
                // Ticks every 40 ms on a pool thread until the progress window closes; update only
                // posts prog to the dispatcher.
                timer.Change(0, 40);

                // The worker captures fe and sfd. It may not touch the window itself, so it closes
                // the progress window through the dispatcher.
                Thread elThread = new Thread(delegate()
                   {
                       // Get gives null for what the archive does not hold, such as a folder;
                       // then nothing is written.
                       byte[] data = wfs.Get(fe.internalPath);
                       if (data != null)
                           System.IO.File.WriteAllBytes(sfd.FileName, data);
                       DispFunc func = new DispFunc(progressWindowClose);
                       Dispatcher.BeginInvoke(func);
                   });
                elThread.Start();
            }
        }

        private void Button_Click_5(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.FolderBrowserDialog op = new System.Windows.Forms.FolderBrowserDialog();
            if (op.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                return;
            Pak = false;
            progressWindow = new Progress();
            progressWindow.Show();
            progressWindow.SetPrTotalMax(wfs.GetFilesCount());

            // Thread entry points take no arguments, so the target folder reaches unpak through
            // the path field.
            path = op.SelectedPath;
            Thread elThread = new Thread(unpak);
            elThread.Start();
              
            timer = new Timer(update);
            timer.Change(0, 40);   
        }

        /// <summary>
        /// Holds the destination folder for unpak or the archive file for pak; it is set on the UI
        /// thread before the worker starts.
        /// </summary>
        String path;

        private void unpak()
        {
            FileCount = 0;
            DispFunc func = new DispFunc(progressWindowClose);
            ExtractFolder(ft.FileSystem, path);
            Dispatcher.BeginInvoke(func);
        }
        
        private void pak()
        {
            FileCount = 0;
            DispFunc func = new DispFunc(progressWindowClose);
            // Writes the entries handed over by PutFolderToWfs to the archive at path, using the
            // password from Create.
            wfs.Save(path, password);
            Dispatcher.BeginInvoke(func);
        }
        
        /// <summary>
        /// Runs on the UI thread via the dispatcher; disposing the timer stops further progress
        /// ticks.
        /// </summary>
        private void progressWindowClose()
        {
            timer.Dispose();
            progressWindow.Close();
        }

        

        private void Button_Click_6(object sender, RoutedEventArgs e)
        {
            // Both extractions clear Pak again, so they show their own progress.
            Pak = true;
            SaveFileDialog sfd = new SaveFileDialog();
            sfd.InitialDirectory = Directory.GetCurrentDirectory();
            sfd.FileName = name;
            Nullable<bool> rez = sfd.ShowDialog();
            if (rez == true)
            {
                // Save document
                if (sfd.FileName != "")
                {
                    // All files are handed to wfs.Put on the UI thread before the worker starts
                    // the save.
                    PutFolderToWfs(ft.FileSystem);
                    path = sfd.FileName;
                    progressWindow = new Progress();
                    progressWindow.Show();
                    progressWindow.SetPrTotalMax(wfs.GetFilesCount());
                    Thread elThread = new Thread(pak);
                    elThread.Start();
                    timer = new Timer(update);
                    timer.Change(0, 40);   
                }
            }

           

        }
       
        /// <summary>
        /// Goes depth-first over the tree. Size-0 entries are treated as folders and descended
        /// into; a '..' entry has no children, so the descent ends there. Every other entry is
        /// passed on with its name, in-archive path and disk path.
        /// </summary>
        private void PutFolderToWfs(FolderElement fe)
        {
            foreach (FolderElement folder in fe.child)
            {
               
                if (folder.realSize == 0)
                {
                    PutFolderToWfs(folder);

                }
                else
                {
                     wfs.Put(folder.name, folder.internalPath, folder.fullname);
                }
            }
        }

        /// <summary>
        /// Writes every file under fe to path plus its in-archive path. For example, path D:\out
        /// and \docs\a.txt give D:\out\docs\a.txt, and D:\out\docs is created first.
        /// </summary>
        private void ExtractFolder(FolderElement fe, String path)
        {

            foreach (FolderElement folder in fe.child)
            {
                if (folder.realSize == 0)
                {
                    ExtractFolder(folder, path);
                }
                else
                {
                    // An entry whose path resolves outside the target folder, such as one with ..\
                    // segments, is skipped.
                    if (!IsInsideFolder(path, path + folder.internalPath))
                        continue;
                    source = "WFS\\" + folder.internalPath;
                    String toUnpak = path + folder.internalPath;
                    dest = toUnpak;
                    // internalPath starts with a backslash, so the last one is always found, and
                    // cutting there leaves the folder to create.
                    int pos = toUnpak.LastIndexOf('\\');
                    toUnpak = toUnpak.Substring(0, pos);
                    Directory.CreateDirectory(toUnpak);     
                    // A file that is not in the archive yet, such as one just added, has no data.
                    byte[] data = wfs.Get(folder.internalPath);
                    if (data != null)
                        System.IO.File.WriteAllBytes(path + folder.internalPath, data);
                    FileCount++;
                }
            }
        }

        /// <summary>
        /// GetFullPath resolves .. segments before the prefix test. The trailing separator keeps
        /// D:\out2 from counting as inside D:\out, and the test ignores case. An empty base stands
        /// for the root of the current drive.
        /// </summary>
        private static bool IsInsideFolder(String baseFolder, String target)
        {
            String root = Path.GetFullPath(String.IsNullOrEmpty(baseFolder) ? "\\" : baseFolder);
            if (!root.EndsWith(Path.DirectorySeparatorChar.ToString()))
                root += Path.DirectorySeparatorChar;
            return Path.GetFullPath(target).StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Enters the selected folder or goes up through '..', then rebinds the grid and selects
        /// row 1, the first entry after '..' in a subfolder. On a file row Select does nothing, but
        /// the grid is still rebound.
        /// </summary>
        private void dataGrid1_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            int ind = dataGrid1.SelectedIndex;
            if(ind!= -1)
            {
                dataGrid1.ItemsSource = null;
                ft.Select(ind); 
                dataGrid1.ItemsSource = ft.GetChilds();
                dataGrid1.SelectedIndex = 1;
            }
        }

        /// <summary>
        /// Pressing Return does the same as a double click.
        /// </summary>
        private void dataGrid1_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            int ind = dataGrid1.SelectedIndex;
            if(e.Key == Key.Return && ind!= -1)
            {
                 dataGrid1.ItemsSource = null;
                ft.Select(ind);
                dataGrid1.ItemsSource = ft.GetChilds();
                dataGrid1.Focus();
                dataGrid1.SelectedIndex = 1;
                dataGrid1.Focus();
            }
        }
       
       
        private void SetMode(Mode m)
        {
            switch (m)
            {
                case Mode.free:
                    break;
                case Mode.create:
                    break;
                case Mode.add:
                    break;
                case Mode.open:
                    break;
            }
        }


    }
}
