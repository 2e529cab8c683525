/*
 * Links a directory group to the GroupInfo of its parent, so following FatherGroup repeatedly
 * walks up the group hierarchy.
 */
using RealPresenceDesktop.XMLAPI.schema;

namespace RealPresenceDesktop.Model.LDAP
{
    public class GroupInfo
    {
        private DirectoryGroup _currentGroup;
        public DirectoryGroup CurrentGroup
        {
            get { return _currentGroup; }
            set { _currentGroup = value; }
        }

        /// <summary>
        /// Stays null until assigned, and that null ends the upward walk.
        /// </summary>
        private GroupInfo _fatherGroup;
        public GroupInfo FatherGroup
        {
            get { return _fatherGroup; }
            set { _fatherGroup = value; }
        }
    }
}
