using UnityEngine;

namespace BoplGooSwap
{
    // A cosmetic mote of goo that falls, shrinks and fades out.
    internal sealed class SlimeDrop : MonoBehaviour
    {
        private const int MaxAlive = 90;   // hard cap on live drops
        private static int _alive;

        private SpriteRenderer _renderer;
        private Vector2 _velocity;
        private Color _color;
        private float _size;
        private float _life;
        private float _age;

        public static void Spawn(Vector3 position, Vector2 velocity, float size, float life, Color color, SpriteRenderer sortLike)
        {
            // Once the cap is reached, new drops are skipped without notice.
            if (_alive >= MaxAlive) return;   // cosmetic only: no pool, no reuse to get wrong
            var go = new GameObject("SlimeDrop") { transform = { position = position } };
            var sr = go.AddComponent<SpriteRenderer>();
            sr.sprite = IconFactory.GooDrop();
            if (sortLike != null)
            {
                sr.sortingLayerID = sortLike.sortingLayerID;
                sr.sortingOrder = sortLike.sortingOrder - 1;   // always beneath what dropped it
            }
            var drop = go.AddComponent<SlimeDrop>();
            drop._renderer = sr;
            drop._velocity = velocity;
            drop._color = color;
            drop._size = size;
            drop._life = life;
            _alive++;
        }

        /// <summary>
        /// This pairs with the increment in Spawn. A drop destroyed in any way, by timeout or with
        /// its scene, frees its slot.
        /// </summary>
        private void OnDestroy() => _alive--;

        private void Update()
        {
            _age += Time.deltaTime;
            // k runs from 0 to 1 over the drop's life. Example: life 0.5 and age 0.25 give k =
            // 0.5, scale 62.5% and alpha 0.75.
            float k = Mathf.Clamp01(_age / _life);
            // A constant downward acceleration of 22 units/s².
            _velocity.y -= 22f * Time.deltaTime;
            transform.position += (Vector3)(_velocity * Time.deltaTime);
            transform.localScale = Vector3.one * (_size * (1f - 0.75f * k));
            Color c = _color;
            c.a = 1f - k * k;                   // holds its colour, then thins out
            _renderer.color = c;
            if (_age >= _life) Destroy(gameObject);
        }
    }
}
