// Stand-in for the desktop program's media library (not in this repo): a person group. Each ".group" file under a
// library's folder is one group, named after the file. It is plain text: a line "[Name]" starts a person of the
// group, each other line that is not empty and not a "#" comment names a file in which that person's face is
// approved (a full path or relative to the group file). Lines before the first "[Name]" belong to a person named
// like the group.

namespace Nero.Framework.MediaLibrary
{
    /// <summary>
    /// A group of persons.
    /// </summary>
    public class FaceGroup
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="FaceGroup"/> class.
        /// </summary>
        /// <param name="path">The full path of the group file.</param>
        /// <param name="groupName">The name.</param>
        internal FaceGroup(string path, string groupName)
        {
            PKGroup = LibrarySettings.KeyOf("group|" + path);
            GroupName = groupName;
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// Gets the primary key, derived from the path of the group file.
        /// </summary>
        public long PKGroup { get; private set; }

        /// <summary>
        /// Gets the name.
        /// </summary>
        public string GroupName { get; private set; }

        #endregion Properties
    }
}
