/*
 * One node of the in-memory archive tree, a folder or a file, with its display name, in-archive
 * path, disk path, sizes and links to its parent and children. FolderTree builds these nodes and
 * walks them.
 */
using System;
using System.Collections.Generic;

namespace WFS_Commander
{
    class FolderElement
    {
        public String name;
        public String fullname;
        public String internalPath;
        /// <summary>
        /// A real size of 0 is what FolderTree and MainWindow treat as a folder.
        /// </summary>
        public int realSize;
        public int packSize;
        /// <summary>
        /// Archive index set while loading an archive; -1 for folders and for files added from
        /// disk.
        /// </summary>
        public int num;
        public FolderElement parent;
        public List<FolderElement> child = new List<FolderElement>();
        public String Имя {get { return name; }   set { name = value; }}
        public int Размер { get { return realSize; } set { realSize = value; } }
        public int Размер_в_архиве { get { return packSize; } set { packSize = value; } }
        public String Путь { get { return internalPath; } set { internalPath = value; } }


        public FolderElement(String name, String internalPath, String fullname, int rSize, int pSize, FolderElement parent, int num = -1)
        {
            this.name = name;
            this.fullname = fullname;
            this.internalPath = internalPath;
            realSize = rSize;
            packSize = pSize;
            this.parent = parent;
            this.num = num;
        }

        public FolderElement getChild(String name)
        {
            foreach (FolderElement folder in child)
            {
                if (folder.name == name)
                    return folder;
            }
            return null;
        }
    }
}
