/*
 * Keeps a tree of FolderElement nodes and a current folder, select, that every listing, index
 * lookup and navigation step works on. Add splits a backslash path under the current folder and
 * creates any missing folders, each new folder getting a '..' entry first. Select moves into a
 * folder or back up through '..'. GetChilds hands the current folder's entries to the grid in the
 * same order that getChild(int) and Select index them.
 */
using System;
using System.Linq;

namespace WFS_Commander
{
    class FolderTree
    {
        private FolderElement select;
        /// <summary>
        /// The root has no '..' entry and an empty internalPath, so its children get paths such as
        /// \docs.
        /// </summary>
        public FolderElement FileSystem = new FolderElement("root", "","root", 0, 0, null);
        
        public FolderTree()
        {
            select = FileSystem;
           
        }
        public int Count
        {
            get { return select.child.Count; }
        }

        public void Select(int index)
        {
           
                // Only entries of size 0 (folders and '..') can be entered. A '..' entry's parent
                // is the folder above the one that holds it, so choosing it moves up one level.
                if (select.child[index].realSize == 0)
                {
                    if (select.child[index].name == "..")
                        select = select.child[index].parent;
                    else
                        select = select.child[index];
                }
          
        }
        public Boolean Add(String path, String fullname, int rSize, int pSize, int num = -1)
        {
            int pos = 0;
            int index = 0;
            int pathLength = path.Length;
            if (path[0] == '\\') index = 1;
            // Throws on an empty path, because path[0] is read first.
            if (path[pathLength - 1] == '\\') pathLength--;
            pos = path.IndexOf('\\', index);
            FolderElement folderSelect = select;
            while (pos != -1 && pos != path.Length - 1)
            {
                string name = path.Substring(index, pos - index);
                index = pos + 1;
                pos = path.IndexOf('\\', index);
                FolderElement tempFolder = folderSelect.getChild(name);
                if (tempFolder == null)
                {
                    tempFolder = new FolderElement(name, folderSelect.internalPath + '\\' + name, fullname, 0, 0, folderSelect);
                    folderSelect.child.Add(tempFolder);
                    tempFolder.child.Add(new FolderElement("..", "..", "..", 0, 0, folderSelect));
                }
                folderSelect = tempFolder;
            }
               
            String nameFile = path.Substring(index, pathLength - index);
            // A name already present in the target folder is not added again, and false is
            // returned.
            if (folderSelect.getChild(nameFile) != null)
            { return false; }
            else
            {
                folderSelect.child.Add(new FolderElement(nameFile, folderSelect.internalPath + '\\' + nameFile, fullname, rSize, pSize, folderSelect,num));
                // A size of 0 marks a folder here too, such as an archive's "\docs\" entry, so
                // it gets its ".." entry as well.
                if (rSize == 0)
                    folderSelect.child.Last().child.Add(new FolderElement("..", "..", "..", 0, 0, folderSelect));
            }
            return true;
        }

        private FolderElement getChild(FolderElement folder,String name)
        {
            foreach (FolderElement temp in folder.child)
            {
                if (temp.name == name)
                    return temp;
                 if (temp.realSize == 0)
                 {
                    FolderElement tmp = getChild(temp, name);
                     if (tmp != null)
                        return tmp;
                 }
            }
            return null;
        }
        public FolderElement getChild(int index)
        {
            return select.child[index];
        }

        public FolderElement[] GetChilds()
        {
            if (select.child.Count > 0)
                return select.child.ToArray();
            return null;
        }
    }
}
