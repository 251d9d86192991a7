// Stand-in for the E-mote player library's EmoteDeviceManager: the library's hold on the graphics
// device its players draw with. Nothing is drawn here, so it holds nothing.
public class EmoteDeviceManager
{
}
