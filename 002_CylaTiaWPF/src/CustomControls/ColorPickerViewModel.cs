/*
 * Backs a colour picker by keeping one colour in linked forms: the displayed Color, its RGB
 * channels and hex text, and a full-brightness ReferenceColor with a SliderValue brightness
 * factor, where Color is ReferenceColor scaled by the slider. Editing a channel or the hex text
 * rebuilds reference and slider from the new colour and moves the marker on the owned
 * ColorPickerCircleViewModel. That view model's ColorChanged event feeds back in as a new
 * reference colour. ApplyCommand marks the result applied and raises RequestClose, and Dispose
 * detaches from the wheel's event.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using System;
using System.Drawing;
using System.Windows.Input;

namespace CylaTia.WPF.CustomControls
{
public class ColorPickerViewModel : ObservableObject, IDisposable
{
    private Color _color;
    /// <summary>
    /// Colour at full brightness, with its largest channel stretched to 255 when derived from a
    /// non-black colour.
    /// </summary>
    private Color _referenceColor;
    /// <summary>
    /// Brightness factor, normally 0 to 1, that scales _referenceColor into _color.
    /// </summary>
    private double _sliderValue = 1;
    private int _red;
    private int _green;
    private int _blue;
    private string _hexCode;
    private bool _isApplied;
    /// <summary>
    /// Raised by ApplyAction after IsApplied is set, so a handler closing the view can read the
    /// result.
    /// </summary>
    public EventHandler RequestClose;
    public bool IsApplied
    {
        get => _isApplied;
        set => _isApplied = value;
    }
    public Color Color
    {
        get => _color;
        set
        {
            // Pushes the new channels into Red, Green and Blue; those setters find the value
            // already equal to Color and stop there, which keeps them from calling back into this
            // setter.
            if (SetProperty(ref _color, value))
            {
                Red = Color.R;
                Green = Color.G;
                Blue = Color.B;
                HexCode = "#" + _color.R.ToString("X2") + _color.G.ToString("X2") + _color.B.ToString("X2");
            }
        }
    }
    public Color ReferenceColor
    {
        get => _referenceColor;
        set
        { 
            if(SetProperty(ref _referenceColor, value))
            {
                // A new reference keeps the current slider, e.g. reference (255,127,0) at slider
                // 0.5 gives (127,63,0).
                Color = GetColorFromReferenceColor();
            }
        }
    }
    public double SliderValue
    {
        get => _sliderValue;
        set
        {
            if (SetProperty(ref _sliderValue, value))
            {
                // Fields are written directly so ReferenceColor is kept and only the scaled colour
                // changes, with notifications raised by hand. The marker need not move, as its
                // radius chroma/v is unchanged when all channels scale together.
                _color = GetColorFromReferenceColor();
                _red = Color.R;
                _green = Color.G;
                _blue = Color.B;
                _hexCode = "#" + _color.R.ToString("X2") + _color.G.ToString("X2") + _color.B.ToString("X2");
                OnPropertyChanged(nameof(Red));
                OnPropertyChanged(nameof(Green));
                OnPropertyChanged(nameof(Blue));
                OnPropertyChanged(nameof(HexCode));
                OnPropertyChanged(nameof(Color));
            }
        }
    }
    public int Red
    {
        get => _red;
        set
        {
            if (value < 0 || value > 255) return;
            if (SetProperty(ref _red, value))
            {
                // Equals Color.R when the Color setter itself assigned the channel; only an
                // outside edit rebuilds colour, reference, slider and marker.
                if(value != Color.R)
                {
                    Color = Color.FromArgb(value, Color.G, Color.B);
                    UpdateReferenceColorFromColor();
                    CalculatePositions();
                }
            }
        }
    }
    public int Green
    {
        get => _green;
        set
        {
            if (value < 0 || value > 255) return;
            if (SetProperty(ref _green, value))
            {
                if (value != Color.G)
                {
                    Color = Color.FromArgb(255, Color.R, value, Color.B);
                    UpdateReferenceColorFromColor();
                    CalculatePositions();
                }
            }
        }
    }
    public int Blue
    {
        get => _blue;
        set
        {
            if (value < 0 || value > 255) return;
            if (SetProperty(ref _blue, value))
            {
                if (value != Color.B)
                {
                    Color = Color.FromArgb(255, Color.R, Color.G, value);
                    UpdateReferenceColorFromColor();
                    CalculatePositions();
                }
            }
        }
    }
    public string HexCode
    {
        get => _hexCode;
        set
        {
            if (value == _hexCode) return;
            // Only a 7-character "#RRGGBB" or a bare 6-digit code updates the colour; one that is
            // not a colour throws before it is stored. Any other text is stored as typed, so
            // partial input can be edited.
            if(value.StartsWith("#") && value.Length == 7)
            {
                var color = ColorTranslator.FromHtml(value);
                SetProperty(ref _hexCode, value);
                // When the parsed colour differs, the Color setter rewrites HexCode in upper case,
                // so "#ff8000" ends as "#FF8000".
                Color = color;
                UpdateReferenceColorFromColor();
                CalculatePositions();
            }
            else if(value.Length == 6 && !value.StartsWith("#"))
            {
                var color = ColorTranslator.FromHtml("#" + value);
                // A bare code is stored with a leading # added.
                SetProperty(ref _hexCode, "#" + value);
                Color = color;
                UpdateReferenceColorFromColor();
                CalculatePositions();
            }
            else
            {
                SetProperty(ref _hexCode, value);
            }
        }
    }
    public ICommand ApplyCommand { get; set; }
    public ColorPickerCircleViewModel ColorPickerCircleViewModel { get; }
    public ColorPickerViewModel(Color color)
    {
        ApplyCommand = new RelayCommand(ApplyAction);
        ColorPickerCircleViewModel = new ColorPickerCircleViewModel(color);
        ColorPickerCircleViewModel.ColorChanged += OnColorChanged;
        Color = color;

        double max = color.R;
        if (Color.G > max) max = Color.G;
        if (Color.B > max) max = Color.B;
        // The slider is the largest channel over 255 and must be set before ReferenceColor, whose
        // setter rescales by it; e.g. (100,50,0) gives slider 100/255 and reference (255,127,0).
        _sliderValue = max / 255.0;
        if(max == 0)
        {
            // Black has no hue, so white is used and slider 0 still yields black.
            ReferenceColor = Color.White;
        }
        else
        {
            ReferenceColor = Color.FromArgb((int)(color.R * 255 / max), (int)(color.G * 255 / max), (int)(color.B * 255 / max));
        }
        CalculatePositions();
    }
    ~ColorPickerViewModel() 
    { 
        Dispose(false);
    }
    public void OnColorChanged(object sender, EventArgs e)
    {
        // A pick on the wheel replaces the reference colour while keeping the current brightness.
        ReferenceColor = ColorPickerCircleViewModel.Color;
    }
    private void ApplyAction()
    {
        IsApplied = true;
        RequestClose?.Invoke(this, EventArgs.Empty);
    }
    public Color GetColorFromReferenceColor()
    {
        // Each channel is scaled, truncated and clamped to 0..255, so a slider above 1 or below 0
        // saturates.
        int r = (int)(ReferenceColor.R * _sliderValue);
        int g = (int)(ReferenceColor.G * _sliderValue);
        int b = (int)(ReferenceColor.B * _sliderValue);
        r = Math.Max(0, Math.Min(r, 255));
        g = Math.Max(0, Math.Min(g, 255));
        b = Math.Max(0, Math.Min(b, 255));
        return Color.FromArgb(r, g, b);
    }
    public void UpdateReferenceColorFromColor()
    {
        // Inverse of GetColorFromReferenceColor: the largest channel gives the slider, and the
        // channels are stretched so that one reaches 255.
        double max = _color.R;
        if (_color.G > max) max = _color.G;
        if (_color.B > max) max = _color.B;
        if(max == 0)
        {
            // For black the old reference colour is kept, so the wheel keeps its hue and marker.
            _sliderValue = 0;
            Color = Color.Black;
        }
        else
        {
            _sliderValue = max / 255.0;
            _referenceColor = Color.FromArgb((int)(_color.R * 255 / max), (int)(_color.G * 255 / max), (int)(_color.B * 255 / max));
            Color = _color;
        }
        // Raised here because the fields above were written directly.
        OnPropertyChanged(nameof(SliderValue));
        OnPropertyChanged(nameof(ReferenceColor));
    }
    private void CalculatePositions()
    {
        // At zero brightness the marker stays where it was.
        if (_sliderValue == 0) return;
        // Converts the reference colour to HSV hue and saturation and places the marker in polar
        // form on a 256-unit square: the angle is the hue and the distance from the centre is the
        // saturation.
        float red = ReferenceColor.R / 255.0f;
        float green = ReferenceColor.G / 255.0f;
        float blue = ReferenceColor.B / 255.0f;
        float v = Math.Max(Math.Max(red, green), blue);
        float chroma = Math.Max(Math.Max(red, green), blue) - Math.Min(Math.Min(red, green), blue);
        float hue;
        // The hue sector follows the largest channel, checking red, then green, then blue when
        // channels tie.
        if (chroma == 0)
        {
            hue = 0;
        }
        else if(red == v)
        {
            hue = (green - blue) / chroma;
        }
        else if(green == v)
        {
            hue = 2.0f + (blue - red) / chroma;
        }
        else
        {
            hue = 4.0f + (red - green) / chroma;
        }
        hue *= 60;
        if (hue < 0.0f) hue += 360.0f;

        // Saturation; the 0.0001 floor avoids dividing by zero.
        float radius = chroma / Math.Max(0.0001f, v);

        float x = radius * (float)Math.Cos(hue * Math.PI / 180);
        float y = radius * (float)Math.Sin(hue * Math.PI / 180);

        // Maps -1..1 onto 0..1; e.g. pure red has hue 0 and radius 1, giving x 1 and y 0, so the
        // marker lands at (248.5, 120.5).
        float normalizedX = (x + 1) / 2;
        float normalizedY = (y + 1) / 2;

        ColorPickerCircleViewModel.SelectedPositionX = (256 * normalizedX) - 7.5;
        ColorPickerCircleViewModel.SelectedPositionY = (256 * normalizedY) - 7.5;
    }
    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }
    protected virtual void Dispose(bool disposing)
    {
        // Only explicit disposal unsubscribes; the finalizer path does nothing.
        if (disposing)
        {
            ColorPickerCircleViewModel.ColorChanged -= OnColorChanged;
        }
    }
}
}
