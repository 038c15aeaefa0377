/*
 * Protobuf contract for saved tutorial progress: a completion value per phase, the step to resume
 * at in phases 2 and 3, the handler names saved for those phases, the time of the last finished
 * step and a step number held on the server. The ProtoMember numbers fix the stored format, so
 * changing or reusing one breaks reading data saved earlier.
 */
using System;
using ProtoBuf;

namespace Tutorial
{
    [ProtoContract]
    public class TutorialData
    {
        [ProtoMember(1)]
        public int IsPhase1Completed { get; set; }

        [ProtoMember(2)]
        public int IsPhase2Completed { get; set; }

        [ProtoMember(3)]
        public int IsPhase3Completed { get; set; }

        [ProtoMember(4)]
        public int Phase2Step { get; set; }

        [ProtoMember(5)]
        public int Phase3Step { get; set; }

        [ProtoMember(6)]
        public string Phase2TutorialHandlerName { get; set; }

        [ProtoMember(7)]
        public string Phase3TutorialHandlerName { get; set; }

        [ProtoMember(8)]
        public DateTime LastStepFinishedTime { get; set; }

        [ProtoMember(9)]
        public int StepOnServer { get; set; }
    }
}
