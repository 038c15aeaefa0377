/*
 * Audio-source wrapper offering stop and destroy, volume, looping, clip length and playing state.
 */
using UnityClient;

public interface ICustomSource
{
    void StopPlay();
    void Destroy();

    int InstanceId { get; }
    string RepositoryId { get; }
    float SourceVolume { get; set; }
    float ClipLengt { get; }
    bool IsLoop { get; set; }

    bool IsPlaying { get; }
}
