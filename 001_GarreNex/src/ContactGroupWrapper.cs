/*
 * Wraps a Lync contact group so callers get one MembershipChanged notification, carrying the
 * wrapper itself, whenever a contact is added to or removed from the group. The constructor hooks
 * the group's add and remove events. For distribution groups only, it also keeps a typed reference
 * exposed through DGroup.
 */
using System;

using System.Windows.Controls;
using Microsoft.Lync.Model;
using Microsoft.Lync.Model.Group;

namespace GarreNex
{
    public class ContactGroupWrapper
    {
        /// <summary>
        /// Handlers receive the wrapper rather than the changed contact, so they must read the
        /// group again to learn what changed.
        /// </summary>
        public delegate void membershipChangedDelegate(ContactGroupWrapper thisGroup);
        public event membershipChangedDelegate MembershipChanged;
       
        DistributionGroup _DistributionGroup;
        Group _Group;

        /// <summary>
        /// Returns the group's name, so the wrapper shows as that name wherever it is turned into
        /// text.
        /// </summary>
        public override string ToString()
        {
            return _Group.Name;
        }

        public Group LyncGroup
        {
            get
            {
                return _Group;
            }
        }

        /// <summary>
        /// Null unless the wrapped group's Type was DistributionGroup when the wrapper was built.
        /// </summary>
        public DistributionGroup DGroup
        {
            get { return _DistributionGroup; }
        }

        /// <summary>
        /// As which ever group comes in, wrap and keep a private instance.
        /// If the group !is of type Distribution then the _DistributionGroup will
        /// Remain null.  You cannot check a group's type --and you cannot subscribe
        /// to changes before the subscription to the group changed events.  Hence
        /// we do the casting check here in the constructor in advance of setting
        /// up the event handlers.
        /// </summary>
        /// <param name="group"></param>
        public ContactGroupWrapper(Group group)
        {
            _Group = group;
            _Group.ContactAdded += new EventHandler<GroupMemberChangedEventArgs>(_Group_ContactAdded);
            _Group.ContactRemoved += new EventHandler<GroupMemberChangedEventArgs>(_Group_ContactRemoved);
            if (group.Type == GroupType.DistributionGroup)
            {
                _DistributionGroup = (DistributionGroup)group;
            }
        }

        /// <summary>
        /// Added and removed contacts are reported the same way, and the event arguments are
        /// dropped.
        /// </summary>
        void _Group_ContactRemoved(object sender, GroupMemberChangedEventArgs e)
        {
            if (MembershipChanged != null)
            {
                MembershipChanged(this);

            }
        }

        void _Group_ContactAdded(object sender, GroupMemberChangedEventArgs e)
        {
            if (MembershipChanged != null)
            {
                MembershipChanged(this);
            }
        }  
    }
}
