/*
 * Pairs two face entities with the verification result comparing them.
 */
using Microsoft.ProjectOxford.Face.Contract;

namespace TwinsOrNotRobot
{
    public class Faces
    {
        public FaceEntity faceLeft;

        public FaceEntity faceRight;

        public VerifyResult result;
    }
}
