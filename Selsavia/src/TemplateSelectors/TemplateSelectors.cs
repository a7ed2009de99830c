using Selsavia.Core.ViewModels;
using Selsavia.Core.ViewModels.Pages;
using Xamarin.Forms;

namespace Selsavia.TemplateSelectors
{
    /// <summary>
    /// The first group of the wall (today) gets TodayTemplate, every other group YesterdayTemplate.
    /// </summary>
    public class VideoWallGroupHeaderTemplateSelector : DataTemplateSelector
    {
        public DataTemplate TodayTemplate { get; set; }

        public DataTemplate YesterdayTemplate { get; set; }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            var groups = (container as ItemsView)?.ItemsSource as System.Collections.IList;
            return groups != null && groups.Count > 0 && groups[0] == item ? TodayTemplate : YesterdayTemplate;
        }
    }

    /// <summary>
    /// Picks a community group row: the create-group row, a group the user belongs to, an
    /// invitation, or a group to join.
    /// </summary>
    public class CommunityGroupItemTemplateSelector : DataTemplateSelector
    {
        public DataTemplate MyGroup { get; set; }

        public DataTemplate NewGroup { get; set; }

        public DataTemplate InviteGroup { get; set; }

        public DataTemplate UnjoinedGroup { get; set; }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            var group = item as CommunityGroupViewModel;
            return group?.IsNewGroup == true ? NewGroup : group?.IsInvitation == true ? InviteGroup : group?.IsMember == true ? MyGroup : UnjoinedGroup;
        }
    }
}
