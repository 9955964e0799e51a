// Stand-in for the camera component of the AmplifyColor colour-grading plug-in, which no registry
// serves. It grades nothing: it keeps whether it is enabled and which lookup texture it holds.
public class AmplifyColorEffect : UnityEngine.MonoBehaviour
{
    public UnityEngine.Texture LutTexture;
}
