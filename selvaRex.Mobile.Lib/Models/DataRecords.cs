/*
 * Defines small data records for codes, labels and extra data, plus TileInfo, a bindable summary
 * of a student for display. TileInfo copies its id, title, picture and avatar name from a
 * StudentUser when it is built. After that, only SubTitle and IsSelected can change, and each
 * change raises PropertyChanged so bound views refresh.
 */
using System;

namespace selvaRex.Mobile.Lib.Models
{
    /// <summary>
    /// ExtraData
    /// </summary>
    public record ExtraData(int Code, Language Name, Language Description, string Value);


    /// <summary>
    /// Discipline
    /// </summary>
    public record Matiere(int Code, string Label);
    /// <summary>
    /// Year or grade
    /// </summary>
    public record Niveau(string Code, string Label);
    /// <summary>
    /// Reduce Student Infos
    /// </summary>
    public record TileInfo : System.ComponentModel.INotifyPropertyChanged
    {
        private string subTitle;
        private bool isSelected;
        public event System.ComponentModel.PropertyChangedEventHandler? PropertyChanged;
        /// <summary>
        /// CallerMemberName fills propertyName with the name of the calling property, so the
        /// setters call this with no argument.
        /// </summary>
        private void NotifyPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// SubTitle stays null here, because its setter is never called and its backing field keeps
        /// its default.
        /// </summary>
        public TileInfo(StudentUser s)
        {
            Id = s.Id;
            Title = s.FullName;
            Picture = s.Picture;
            AvatarName = s.FirstName;
        }
        public TileInfo(StudentUser s, string subTitle)
        {
            Id = s.Id;
            Title = s.FullName;
            // This goes through the SubTitle setter, but no handler can be attached yet during
            // construction, so the event reaches no listener.
            SubTitle = subTitle;
            Picture = s.Picture;
            AvatarName = s.FirstName;
        }
        /// <summary>
        /// Student Id
        /// </summary>
        public Guid Id { get; init; }
        /// <summary>
        /// Tile title
        /// </summary>
        public string Title { get; init; }
        /// <summary>
        /// Name used for the avatar
        /// </summary>
        public string AvatarName { get; init; }
        public string SubTitle
        {
            get => subTitle;
            set
            {
                // Assigning the value it already holds raises no event, so bound views are not
                // refreshed for nothing.
                if (subTitle != value)
                {
                    subTitle = value;
                    NotifyPropertyChanged();
                }
            }
        }
        public bool IsSelected
        {
            get => isSelected;
            set
            {
                // Same guard as SubTitle: setting IsSelected to true twice raises PropertyChanged
                // only once.
                if (isSelected != value)
                {
                    isSelected = value;
                    NotifyPropertyChanged();
                }
            }
        }
        /// <summary>
        /// Student picture
        /// </summary>
        public Microsoft.Maui.Controls.ImageSource Picture { get; init; }
    }

    /// <summary>
    /// Contains teacher and his index
    /// For Lambda expressions in queries
    /// </summary>
    public record TeacherWI(Teacher Teacher, int Index);
}
