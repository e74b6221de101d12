// Stand-in for the desktop program's media library (not in this repo): a person's membership of a group (see
// FaceGroup for the file that holds it).

namespace Nero.Framework.MediaLibrary
{
    /// <summary>
    /// A person in a group.
    /// </summary>
    public class FaceGroupPerson
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="FaceGroupPerson"/> class.
        /// </summary>
        internal FaceGroupPerson(long fkGroup, long fkPerson)
        {
            FKGroup = fkGroup;
            FKPerson = fkPerson;
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// Gets the key of the group.
        /// </summary>
        public long FKGroup { get; private set; }

        /// <summary>
        /// Gets the key of the person (derived from the person's name).
        /// </summary>
        public long FKPerson { get; private set; }

        #endregion Properties
    }
}
