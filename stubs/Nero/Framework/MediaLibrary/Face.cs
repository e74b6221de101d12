// Stand-in for the desktop program's media library (not in this repo): a person's face in a file (see FaceGroup
// for the file that lists them).

namespace Nero.Framework.MediaLibrary
{
    /// <summary>
    /// A face of a person in a file.
    /// </summary>
    public class Face
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="Face"/> class.
        /// </summary>
        internal Face(long fkPerson, long fkFile, FaceState state)
        {
            FKPerson = fkPerson;
            FKFile = fkFile;
            StateInternal = (int)state;
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// Gets the key of the person.
        /// </summary>
        public long FKPerson { get; private set; }

        /// <summary>
        /// Gets the key of the file.
        /// </summary>
        public long FKFile { get; private set; }

        /// <summary>
        /// Gets the state (a <see cref="FaceState"/>).
        /// </summary>
        public int StateInternal { get; private set; }

        #endregion Properties
    }
}
