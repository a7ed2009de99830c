using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MvvmCross.ViewModels;

namespace Selsavia.Core.ViewModels.Pages
{
    /// <summary>
    /// The video wall's groups ("Today", "Yesterday"). A wall index counts previews across all
    /// groups in order, so the first preview of the second group follows the last of the first.
    /// </summary>
    public class PreviewsViewModel : MvxViewModel
    {
        public MvxObservableCollection<VideoPreviewGroup> PreviewsGroups { get; } = new MvxObservableCollection<VideoPreviewGroup>();

        // Copies are walked, since the groups are also changed from background loads.
        private List<VideoPreview> AllPreviews() => PreviewsGroups.ToList().SelectMany(g => g.ToList()).ToList();

        public int PreviewsCount() => PreviewsGroups.ToList().Sum(g => g.Count);

        public VideoPreview GetVideoPreviewByWallIndex(int index) => AllPreviews().ElementAtOrDefault(index);

        public VideoPreview GetVideoPreviewById(string videoId) => AllPreviews().FirstOrDefault(p => p.Id == videoId);

        public int GetIndexByVideoPreview(VideoPreview preview) => AllPreviews().IndexOf(preview);

        public void RemoveVideoPreview(VideoPreview preview)
        {
            PreviewsGroups.FirstOrDefault(g => g.Contains(preview))?.Remove(preview);
        }

        /// <summary>
        /// Silences every preview and leaves one empty "Today" group for the next load to replace.
        /// </summary>
        public Task ClearVideoPreviews()
        {
            foreach (var preview in AllPreviews())
            {
                preview.StopAudio();
                preview.Stop();
            }
            PreviewsGroups.Clear();
            PreviewsGroups.Add(new VideoPreviewGroup("Today", new MvxObservableCollection<VideoPreview>(), true));
            return Task.CompletedTask;
        }
    }
}
