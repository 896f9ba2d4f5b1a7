using System;
using System.Linq;

namespace Moto_DR_Player
{
    /// <summary>
    /// Every callback receives the slider that raised it, so one implementer can serve several
    /// sliders and tell them apart.
    /// </summary>
    public interface IMSCSliderPlayer_IF
    {

        bool Slider_Clicked(FENLEVELSliderPlayer slider);
        void Slider_DragStart(FENLEVELSliderPlayer slider);
        void Slider_DragContinue(FENLEVELSliderPlayer slider);
        void Slider_DragEnd(FENLEVELSliderPlayer slider, bool isDragOutOfBound); // if isDragOutOfBound, drag operation may out of bounding rectacele but slider was dragged.
        void Slider_RequestThumb(FENLEVELSliderPlayer slider, TimeSpan position, double posX);  // positio is relative-time from beginning of the video. posX is thumb x-position on the slider belt.
        void Slider_EndThumb(FENLEVELSliderPlayer slider);

    }
}
