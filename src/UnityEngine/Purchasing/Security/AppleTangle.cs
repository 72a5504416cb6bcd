// WARNING: Do not modify! Generated file.

namespace UnityEngine.Purchasing.Security {
    /// <summary>
    /// Keeps a byte block in stored form and rebuilds the usable bytes only when Data() is called;
    /// nothing else in the class reads these fields.
    /// </summary>
    public class AppleTangle
    {
        /// <summary>
        /// Decoded from Base64 once, when the class is first touched; these bytes are only the
        /// input to the rebuild, not the bytes callers receive.
        /// </summary>
        private static byte[] data = System.Convert.FromBase64String("HbEXOeiOuIBtpbcc5zb0yWLhKr0BCds47fn/awWF6xlSUUnaZ0wJ5mrJmd1dkK2G/EFwpYukcBDZs+UfH5AHXqWkqjihG4u8hN5/lqdxyLzew8zDycvez4rI04rLxNOK2svY3oAs4ixdp6urr6+qmsiboZqjrKn/Kr6BesPtPtyjVF7BJ4TqDF3t59XNJaIeil1hBoaKxdoclauaJh3pZcTOisnFxM7D3sPFxNmKxcyK39nPzp+Jv+G/87cZPl1cNjRl+hBr8vooq6qso4As4ixdyc6vq5orWJqArNrGz4rpz9jew8zDycvew8XEiuvfrJqlrKn/t7mrq1Wur5qpq6tVmresqf+3pK68rr6BesPtPtyjVF7BJ66suaj/+Zu5mrusqf+uoLmg69ra0Jooq9yapKyp/7elq6tVrq6pqKvewsXYw97Tm7yavqyp/66puafr2rUvKS+xM5ftnVgDMeokhn4bOrhyisXMit7Cz4rews/Eisva2sbDycutRteTKSH5inmSbhsVMOWgwVWBVryavqyp/66puafr2trGz4r4xcXeG5ryRvCumCbCGSW3dM/ZVc30zxavqqkoq6WqmiiroKgoq6uqTjsDowJ21IifYI9/c6V8wX4Ijom7XQsGPzTQpg7tIfF+vJ2ZYW6l52S+w3vaxs+K+MXF3orp65q0vaeanJqemITqDF3t59Wi9Jq1rKn/t4muspq8ooGsq6+vrairvLTC3t7a2ZCFhd2cM+aH0h1HJjF2Wd0xWNx43Zrla/jPxsPLxMnPisXEit7Cw9mKyc/Yxs+K48TJhJuMmo6sqf+uobm369qnrKOALOIsXaerq6+vqqkoq6uq9nOc1Wst/3MNMxOY6FFyf9s01Av4n5ibnpqZnPC9p5mfmpiak5ibnpqaKK4RmiipCQqpqKuoqKuomqesoyGzI3RT4cZfrQGImqhCspRS+qN51esCMlN7YMw2jsG7egkRTrGAabVjs9hf96R/1fUxWI+pEP8l5/enW45IQXsd2nWl70uNYFvH0kdNH729jJqOrKn/rqG5t+va2sbPiunP2N7Ixs+K2d7LxM7L2M6K3s/Yx9mKy4rp65ooq4iap6yjgCziLF2nq6urhZoraayigayrr6+tqKiaKxywKxnYy8new8nPitney97Px8/E3tmEmiXZK8pssfGjhTgYUu7iWsqSNL9f04rL2dnfx8/ZisvJyc/a3svEyc/zDa+j1r3q/Lu03nkdIYmR7Ql/xcPMw8nL3sPFxIrr397CxdjD3tObisvEzorJz9jew8zDycvew8XEitrjctw1mb7PC90+Y4eoqauqqwkoq4aKyc/Y3sPMw8nL3s+K2sXGw8nTovSaKKu7rKn/t4quKKuimiirrpqau6yp/66guaDr2trGz4rjxMmEm5eMzYogmcBdpyhldEEJhVP5wPHOtTtxtO36Qa9H9NMuh0GcCP3m/0alN5dZgeOCsGJUZB8TpHP0tnxhlxRe2TFEeM6lYdPlnnIIlFPSVcFi79S15sH6POsjbt7Iobop6y2ZICuZnPCayJuhmqOsqf+urLmo//mbud3dhMva2sbPhMnFx4XL2trGz8nL+gAgf3BOVnqjrZ0a39+L");
        /// <summary>
        /// Read only by Data(); data, order and key work as one set, so replacing any one of them
        /// alone changes what Data() returns.
        /// </summary>
        private static int[] order = new int[] { 59,24,57,23,39,24,32,21,43,20,34,39,29,30,57,28,24,49,41,51,29,26,57,54,41,32,31,35,48,38,54,47,58,47,59,41,49,51,53,59,42,54,51,46,55,51,52,59,51,54,55,59,53,56,59,57,57,58,58,59,60 };
        private static int key = 170;

        public static byte[] Data() {
        	// Nothing is cached: every call hands the same three fields to the shared helper and
        	// returns its fresh result, so repeated callers pay the rebuild cost each time.
        	return Obfuscator.DeObfuscate(data, order, key);
        }
    }
}
