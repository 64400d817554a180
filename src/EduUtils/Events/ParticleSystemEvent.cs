/*
 * Authors' library: base of effect components that report when their effect is over.
 */
using UnityEngine;

namespace EduUtils.Events
{
    public abstract class ParticleSystemEvent : MonoBehaviour
    {
        public delegate void ParticleSystemDelegate(ParticleSystemEvent target);

        public event ParticleSystemDelegate ParticleSystemDone;

        protected void RaiseParticleSystemDone()
        {
            ParticleSystemDone?.Invoke(this);
        }
    }
}
