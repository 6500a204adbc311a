using CommunityToolkit.Mvvm.ComponentModel;
using System;
using System.Drawing;

namespace CylaTia.WPF.CustomControls
{
/// <summary>
/// The colour wheel: the full-brightness colour picked on it and the marker's position.
/// ColorChanged is raised whenever Color changes.
/// </summary>
public class ColorPickerCircleViewModel : ObservableObject
{
    private Color _color;
    private double _selectedPositionX;
    private double _selectedPositionY;
    public event EventHandler ColorChanged;
    public Color Color
    {
        get => _color;
        set
        {
            if (SetProperty(ref _color, value))
            {
                ColorChanged?.Invoke(this, EventArgs.Empty);
            }
        }
    }
    public double SelectedPositionX
    {
        get => _selectedPositionX;
        set => SetProperty(ref _selectedPositionX, value);
    }
    public double SelectedPositionY
    {
        get => _selectedPositionY;
        set => SetProperty(ref _selectedPositionY, value);
    }
    public ColorPickerCircleViewModel(Color color)
    {
        _color = color;
    }
}
}
