[
  {"bid": "101", "pic": "https://ads.promo-banners.example/pics/leo.png", "curl": "https://play.example/store/apps/details?id=com.example.leo",
   "turl": "https://ads.promo-banners.example/track/click?bid=101", "surl": "https://ads.promo-banners.example/track/show?bid=101"},
  {"bid": "102", "pic": "https://ads.promo-banners.example/pics/mila.png", "curl": "https://play.example/store/apps/details?id=com.example.mila",
   "turl": "https://ads.promo-banners.example/track/click?bid=102", "surl": "https://ads.promo-banners.example/track/show?bid=102"},
  {"bid": "103", "pic": "https://ads.promo-banners.example/pics/leo.png", "curl": "ftp://play.example/leo",
   "turl": "https://ads.promo-banners.example/track/click?bid=103", "surl": "https://ads.promo-banners.example/track/show?bid=103"},
  {"bid": "104", "pic": "https://ads.promo-banners.example/pics/mila.png",
   "turl": "https://ads.promo-banners.example/track/click?bid=104", "surl": "https://ads.promo-banners.example/track/show?bid=104"},
  {"bid": "105", "pic": "https://ads.promo-banners.example/pics/missing.png", "curl": "https://play.example/store/apps/details?id=com.example.tig",
   "turl": "https://ads.promo-banners.example/track/click?bid=105", "surl": "https://ads.promo-banners.example/track/show?bid=105"}
]
