/*
 * Tags an object with one living environment, which RebusGame matches against a word's environment
 * to choose its image.
 */
using UnityEngine;

namespace Games.cap2.cap2game1
{
    public class AnimalLivingEnvironment : MonoBehaviour
    {
        public enum LivingEnvironment
        {
            SAVANĂ,
            POLAR,
            PĂDURE,
            ACVATIC,
            CÂMPIE,
            BALTĂ
        }

        public LivingEnvironment environmnet;
    }
}
